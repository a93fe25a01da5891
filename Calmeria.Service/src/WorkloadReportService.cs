namespace Calmeria.Service
{
    #region Using directives

    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    using Calmeria.Cargo;
    using Calmeria.Cargo.Felles;
    using Calmeria.Cargo.Fravaer;

    using Calmeria.DataAccess;
    using Calmeria.Service.Beregning;
    using Calmeria.Service.Fravaer;

    using SupportLibrary.Data;
    using SupportLibrary.Exceptions;
    using SupportLibrary.Logging;
    using SupportLibrary.SupportLib;

    #endregion
    [Serializable]
    public class WorkloadReportService : AbstractService
    {
        #region Static fields and constants (+ Properties)

        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(WorkloadReportService));

        #endregion
        #region Constructors and destructors

        public WorkloadReportService()
        {
            Log.TraceEntry();
            Log.TraceExit();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Retrieves the workload for the specified <paramref name="ansattNrList"/> for each datetime period specified by the <paramref name="weekPeriods" />.
        /// The report contains total number of planned attendance hours, total absence hours and total attendance hours.
        /// <para>For future dates, the used calculations are the same as for FutureWorkloadReport.</para>
        /// <para>For past dates, the used calculations are the same as for HistoricWorkLoadReport.</para>
        /// </summary>
        /// <param name="ansattNrList">
        /// For information about ansattnr, see parameter 'ansattnr' from span method <see cref="MinTidDataModell.Ansatt.GetAnsattListe"/>. 
        /// If empty list is passed, an empty list is returned. 
        /// </param>
        /// <param name="weekPeriods">
        /// List contants a week number with a startdate and enddate for the specified week number.
        /// A week number with a startdate and enddate is a <see cref="Triple{T1, T2, T3}"/>, where first, second and third property
        /// is week number, weekstarddate and weekenddate.
        /// </param>
        /// <returns>
        /// A list containing week number, total number of planned attendance hours, total absence hours and total attendance hours.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="ansattNrList"/> is null.
        /// Thrown if <paramref name="weekPeriods"/> is null.
        /// </exception>
        public List<EmployeesWorkloadReportCargo> HentWorkloadRapport(List<long> ansattNrList, List<Triple<int, DateTime, DateTime>> weekPeriods)
        {
            return this.HentWorkloadRapport(ansattNrList, weekPeriods, null);
        }

        internal List<EmployeesWorkloadReportCargo> HentWorkloadRapport(List<long> ansattNrList, List<Triple<int, DateTime, DateTime>> weekPeriods, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNrList, weekPeriods, transaction);

            if (ansattNrList == null)
            {
                throw new ArgumentNullException("ansattNrList");
            }

            if (weekPeriods == null)
            {
                throw new ArgumentNullException("weekPeriods");
            }

            // Weeks are reported in the order of weekPeriods, one entry per triple. Duplicate
            // triples give duplicate entries, and an empty weekPeriods gives an empty list.
            List<EmployeesWorkloadReportCargo> results = new List<EmployeesWorkloadReportCargo>();
            if (ansattNrList.Count == 0)
            {
                return results;
            }
                        
            // A transaction is opened here only when the caller passed none. Only that owned
            // transaction is aborted or finalized below, and a caller's transaction is left for
            // the caller to close.
            ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);
            Stopwatch stopwatch = new Stopwatch();

            try
            {
                // Each week goes down one of three paths, chosen by where today falls. A week
                // ending before today is historic, a week holding today is split, and a week
                // starting today or later is future.
                foreach (var weekperiodInfo in weekPeriods)
                {
                    var weeknumber = weekperiodInfo.First;
                    var weekstartdate = weekperiodInfo.Second;
                    var weekenddate = weekperiodInfo.Third;

                    // Attendance stays 0 for the future part of a week, because worked hours exist
                    // only for days already past.
                    double absenceTotal = 0;
                    double attendanceTotal = 0;
                    double plannedHoursTotal = 0;
                                        
                    //HistoricWorkloadReport
                    if (weekenddate.Date < DateTime.Today)
                    {
                        stopwatch.Start();

                        var historicWorkloadReportCargo = GetHistoricWorkLoadReport(ansattNrList, weekstartdate, weekenddate, transactionHelper);
                        absenceTotal = historicWorkloadReportCargo.AbsenceTotal;
                        attendanceTotal = historicWorkloadReportCargo.AttendanceTotal;
                        plannedHoursTotal = historicWorkloadReportCargo.PlannedHoursTotal;

                        stopwatch.Stop();
                        stopwatch.Reset();
                    }

                    //Both HistoricWorkloadReport and FutureWorkloadReport
                    if (DateTime.Today >= weekstartdate && DateTime.Today <= weekenddate)
                    {
                        stopwatch.Start();

                        //need to subtract a day so HistoricWorkloadReport doesnt take all attendances from today into account aswell
                        if (weekstartdate < DateTime.Today)
                        {
                            var historicWorkloadReportCargo = GetHistoricWorkLoadReport(ansattNrList, weekstartdate, DateTime.Today.AddDays(-1), transactionHelper);
                            absenceTotal = historicWorkloadReportCargo.AbsenceTotal;
                            attendanceTotal = historicWorkloadReportCargo.AttendanceTotal;
                            plannedHoursTotal = historicWorkloadReportCargo.PlannedHoursTotal;
                        }

                        var futureWorkloadReportCargo = GetFutureWorkloadReport(ansattNrList, DateTime.Today, weekenddate, transactionHelper);
                        // Planned hours and absence add the future span from today onward to the
                        // historic span. Attendance keeps only the historic value, because today's
                        // registrations are not counted. For example, 20 h planned for Mon–Tue
                        // plus 24 h planned for Wed–Fri gives 44 h.
                        plannedHoursTotal = futureWorkloadReportCargo.PlannedHoursTotal + plannedHoursTotal;
                        absenceTotal = absenceTotal + futureWorkloadReportCargo.AbsenceTotal;

                        stopwatch.Stop();
                        stopwatch.Reset();
                    }

                    //FutureWorkloadReport
                    if (weekstartdate.Date >= DateTime.Today)
                    {
                        stopwatch.Start();

                        var futureWorkloadReportCargo = GetFutureWorkloadReport(ansattNrList, weekstartdate, weekenddate, transactionHelper);
                        
                        absenceTotal = futureWorkloadReportCargo.AbsenceTotal;
                        plannedHoursTotal = futureWorkloadReportCargo.PlannedHoursTotal;

                        stopwatch.Stop();
                        stopwatch.Reset();
                    }

                    results.Add(new EmployeesWorkloadReportCargo
                    {
                        WeekNumber = weeknumber,
                        AbsenceTotal = absenceTotal,
                        PlannedHoursTotal = plannedHoursTotal,
                        AttendanceTotal = attendanceTotal
                    });
                }
            }
            catch (Exception exception)
            {
                // The exception is rethrown unchanged after an owned transaction is aborted, so no
                // partial list of weeks is ever returned.
                Log.TraceCatch(exception);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(results);

            return results;
        }

        /// <summary>
        /// Retrieves the future workload report based on planned attendances and planned absences from date to date.
        /// Only absences registrations, including <b>IS_MANUAL_ABSENCE_CODE</b>, in database is being queried.
        /// </summary>
        /// <param name="ansattNrList">
        /// For information about ansattnr, see parameter 'ansattnr' from span method <see cref="MinTidDataModell.Ansatt.GetAnsattListe"/>.
        /// If empty list is passed, a DTFutureWorkloadReport with '0' in - PlannedHoursTotal and AbsenceTotal is returned.
        /// </param>
        /// <param name="startDate">
        /// The start date to retrieve the report from database.
        /// Cannot be less than today's date.
        /// </param>
        /// <param name="endDate">
        /// The end date to retrieve the report from database.
        /// Cannot be less than today's date.
        /// </param>
        /// <returns>A EmployeesWorkloadReportCargo.</returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown when ansattNrList is null.
        /// </exception>
        /// <exception cref="ValidationException">
        /// Thrown when startDate is before today's date, 
        /// Thrown when enddate is before today's date.
        /// </exception>
        public EmployeesWorkloadReportCargo GetFutureWorkloadReport(List<long> ansattNrList, DateTime startDate, DateTime endDate)
        {
            return GetFutureWorkloadReport(ansattNrList, startDate, endDate, null);
        }

        /// <summary>
        /// Retrieves the future workload report based on planned attendances and planned absences from date to date.
        /// Only absences registrations, including <b>IS_MANUAL_ABSENCE_CODE</b>, in database is being queried.
        /// </summary>
        /// <param name="ansattNrList">
        /// For information about ansattnr, see parameter 'ansattnr' from span method <see cref="MinTidDataModell.Ansatt.GetAnsattListe"/>.
        /// If empty list is passed, a DTFutureWorkloadReport with '0' in - PlannedHoursTotal and AbsenceTotal is returned.
        /// </param>
        /// <param name="startDate">
        /// The start date to retrieve the report from database.
        /// Cannot be less than today's date.
        /// </param>
        /// <param name="endDate">
        /// The end date to retrieve the report from database.
        /// Cannot be less than today's date.
        /// </param>
        /// <param name="transaction">Transaction object.</param>
        /// <returns>A EmployeesWorkloadReportCargo.</returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown when ansattNrList is null.
        /// </exception>
        /// <exception cref="ValidationException">
        /// Thrown when startDate is before today's date, 
        /// Thrown when enddate is before today's date.
        /// </exception>
        internal EmployeesWorkloadReportCargo GetFutureWorkloadReport(List<long> ansattNrList, DateTime startDate, DateTime endDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNrList, startDate, endDate, transaction);

            if (ansattNrList == null)
            {
                throw new ArgumentNullException("ansattNrList");
            }

            // Both ends must be today or later. An end date before the start date passes these
            // checks.
            if (startDate < DateTime.Today)
            {
                throw new ValidationException("startDate must be equal or greater than today's date");
            }

            if (endDate < DateTime.Today)
            {
                throw new ValidationException("endDate must be equal or greater than today's date");
            }
            EmployeesWorkloadReportCargo employeesFutureWorkloadReportCargo = new EmployeesWorkloadReportCargo();
            ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);
            BeregningskjemaService calcService = new BeregningskjemaService();
            AvvikService avvikservice = new AvvikService();
            FravaersPlanService fravaerspService = new FravaersPlanService();

            try
            {
                // Planned hours come from the schedule for every listed employee over the whole
                // range. The absence below is taken out of these same planned hours.
                employeesFutureWorkloadReportCargo.PlannedHoursTotal = calcService.GetFuturePlannedHoursTotal(ansattNrList, startDate, endDate, transactionHelper);

                double avvikEffectTotal = 0;
                List<long> employeeList;
                // Each deviation adds AvvikVerdi percent of the employee's planned hours over the
                // part of the deviation that falls inside the range. For example, 50 on 16 planned
                // hours adds 8 hours.
                foreach (var avvikCargo in avvikservice.ListAvvik(new AnsattNrListe(ansattNrList), startDate, endDate, transactionHelper))
                {
                    employeeList = new List<long> { avvikCargo.AnsattNr };
                    // A deviation running past endDate is cut at endDate. Its start is raised to
                    // startDate, so only planned hours inside the range are counted.
                    if (avvikCargo.TilDato > endDate)
                    {
                        DateTime fromDate = avvikCargo.FraDato <= startDate ? startDate : avvikCargo.FraDato;
                        avvikEffectTotal += calcService.GetFuturePlannedHoursTotal(employeeList, fromDate, endDate, transactionHelper) * avvikCargo.AvvikVerdi / 100d;
                    }
                    else if (avvikCargo.FraDato > startDate)
                    {
                        avvikEffectTotal += calcService.GetFuturePlannedHoursTotal(employeeList, avvikCargo.FraDato, avvikCargo.TilDato, transactionHelper) * avvikCargo.AvvikVerdi / 100d;
                    }
                    else
                    {
                        // Otherwise the deviation began on or before startDate, so counting starts
                        // at startDate.
                        avvikEffectTotal += calcService.GetFuturePlannedHoursTotal(employeeList, startDate, avvikCargo.TilDato, transactionHelper) * avvikCargo.AvvikVerdi / 100d;
                    }
                }

                double leaveEffectTotal = 0;
                // The two false flags are passed on to ListPlannedAbsences as they stand. Entries
                // are taken in order of start date.
                foreach (var fravaerspcargo in fravaerspService.ListPlannedAbsences(new AnsattNrListe(ansattNrList), startDate, endDate, transactionHelper, false, false).SortedListOnStartDateOfFravaersPlanCargos())
                {
                    employeeList = new List<long> { fravaerspcargo.AnsattNr };
                    // A planned absence counts its full planned hours, with no percentage. One
                    // that runs past endDate is counted from the later of its own start and
                    // startDate, as in the deviation case above.
                    if (fravaerspcargo.TilDato > endDate)
                    {
                        DateTime fromDate = fravaerspcargo.FraDato <= startDate ? startDate : fravaerspcargo.FraDato;
                        leaveEffectTotal += calcService.GetFuturePlannedHoursTotal(employeeList, fromDate, endDate, transactionHelper);
                    }
                    else if (fravaerspcargo.FraDato > startDate)
                    {
                        leaveEffectTotal += calcService.GetFuturePlannedHoursTotal(employeeList, fravaerspcargo.FraDato, fravaerspcargo.TilDato, transactionHelper);
                    }
                    else
                    {
                        leaveEffectTotal += calcService.GetFuturePlannedHoursTotal(employeeList, startDate, fravaerspcargo.TilDato, transactionHelper);
                    }
                }

                // Absence is the sum of the percentage-weighted deviations and the full planned
                // absences. Overlapping entries for one employee are each counted, so their hours
                // add up.
                employeesFutureWorkloadReportCargo.AbsenceTotal = avvikEffectTotal + leaveEffectTotal;
            }
            catch (Exception exception)
            {
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                Log.TraceCatch(exception);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(employeesFutureWorkloadReportCargo);

            return employeesFutureWorkloadReportCargo;
        }

        /// <summary>
        /// Gets the historic work load report based on attendances and absences from date to date, and the total plannedhours.
        /// Absences registrations, including <b>IS_MANUAL_ABSENCE_CODE</b> in database, is being queried.
        /// </summary>
        /// <param name="ansattNrList">
        /// For information about ansattnr, see parameter 'ansattnr' from span method <see cref="MinTidDataModell.Ansatt.GetAnsattListe"/>.
        /// </param>
        /// <param name="startDate">
        /// The start date to be used to query database, since all works happens prior to today, startdate can never be today's date.
        /// </param>
        /// <param name="endDate">
        /// The end date to retrive from database (inclusive end day), since all works happens prior to today, startdate can never be today's date.
        /// </param>
        /// <returns>
        /// A EmployeesWorkloadReportCargo.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown when ansattNrList is null.
        /// </exception>
        /// <exception cref="ValidationException">
        /// Thrown when startDate is today's date or later.
        /// Thrown when enddate is today's date or later.
        /// </exception>
        public EmployeesWorkloadReportCargo GetHistoricWorkLoadReport(List<long> ansattNrList, DateTime startDate, DateTime endDate)
        {
            return this.GetHistoricWorkLoadReport(ansattNrList, startDate, endDate, null);
        }

        internal EmployeesWorkloadReportCargo GetHistoricWorkLoadReport(List<long> ansattNrList, DateTime startDate, DateTime endDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNrList, startDate, endDate, transaction);

            if (ansattNrList == null)
            {
                throw new ArgumentNullException("ansattNrList");
            }

            // Both ends must lie strictly before today. This is why the caller stops the historic
            // span at yesterday.
            if (startDate >= DateTime.Today)
            {
                throw new ValidationException("startDate must be less than today's date");
            }

            if (endDate >= DateTime.Today)
            {
                throw new ValidationException("endDate must be less than today's date");
            }            
            EmployeesWorkloadReportCargo employeesHistoricWorkloadReportCargo = new EmployeesWorkloadReportCargo();
            ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);
            // The same interval object is used for both database queries. The false flag is passed
            // to DateTimeInterval as it stands.
            DateTimeInterval timeperiod = new DateTimeInterval(startDate, endDate, false);
            RapporteringSqlDB toBeCallDbMethod = new RapporteringSqlDB();
            ResultatKorreksjonsService service = new ResultatKorreksjonsService();
            
            try
            {
                // Attendance starts from the recorded total. Absence hours inside normal working
                // time are subtracted on the next lines, so attendance becomes recorded hours
                // minus normal-time absence. For example, 40 − 8 gives 32.
                employeesHistoricWorkloadReportCargo.AttendanceTotal = (double)service.GetAttendanceTotalHistoric(ansattNrList, startDate, endDate, transactionHelper);                
                double absenceNORMTotal = toBeCallDbMethod.GetAbsenceNormalWorkhourTotal(ansattNrList, timeperiod, transactionHelper);
                employeesHistoricWorkloadReportCargo.AttendanceTotal = employeesHistoricWorkloadReportCargo.AttendanceTotal - absenceNORMTotal;
                var employeeWorkHoursForTimePeriods = toBeCallDbMethod.HentArbLenAnsattWithDato(ansattNrList, timeperiod, transactionHelper);

                // Each entry gives its work length through the time part of a DateTime, so a
                // length of 7:30 adds 7.5 hours. A length of 24 hours or more cannot be expressed
                // here.
                foreach (var employeesWorkHours in employeeWorkHoursForTimePeriods.Values)
                {
                    employeesHistoricWorkloadReportCargo.PlannedHoursTotal = employeesHistoricWorkloadReportCargo.PlannedHoursTotal + employeesWorkHours.SkjemaArbLengde.TimeOfDay.TotalHours;
                }

                // Absence is read from its own query, separately from the normal-time absence
                // subtracted above.
                employeesHistoricWorkloadReportCargo.AbsenceTotal = (double)service.GetAbsenceTotalDateToDate(ansattNrList, startDate, endDate, transactionHelper);
            }
            catch (Exception exception)
            {
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                Log.TraceCatch(exception);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(employeesHistoricWorkloadReportCargo);
            return employeesHistoricWorkloadReportCargo;
        }
        #endregion
    }
}
