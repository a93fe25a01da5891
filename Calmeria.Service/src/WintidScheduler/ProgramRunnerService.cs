/*
 * Runs one scheduled batch program per call. Run stores the program description and start time in
 * fields, writes a start entry, dispatches on the program name to one private routine, then writes
 * the end entry and records the run through the scheduler service. The routines call domain
 * services for calculation, deletion, calendar and holiday planning, notifications and exports.
 * They report through shared logging helpers that count non-fatal errors in _errorCount, which
 * decides whether the end entry is Ok or Warning. Year-based routines advance RunDate and
 * ProgramParameter1 on the shared cargo, and Run persists those advanced values after a successful
 * dispatch. Any exception that escapes a routine is logged as a failure and rethrown, and the
 * last-run update is skipped.
 */
#region

using log4net;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using Calmeria.Cargo;
using Calmeria.Cargo.AML;
using Calmeria.Cargo.AbsenceCheck;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.DataCollection;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Integration;
using Calmeria.Cargo.Integration.Export;
using Calmeria.Cargo.Kalender;
using Calmeria.Cargo.Shared;
using Calmeria.Cargo.ShiftPlan;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Cargo.WintidScheduler;
using Calmeria.Service.AbsenceCheck;
using Calmeria.Service.AML;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Beregning;
using Calmeria.Service.DataCollection;
using Calmeria.Service.EmailNotifier;
using Calmeria.Service.Fravaer;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Integration.Export;
using Calmeria.Service.Jobb;
using Calmeria.Service.Kalender;
using Calmeria.Service.Mps;
using Calmeria.Service.Reminders;
using Calmeria.Service.ShiftPlan;
using Calmeria.Service.Sikkerhet;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;

#endregion
namespace Calmeria.Service.WintidScheduler;
/// <summary>
/// Executes scheduler programs on behalf of one host (PcName). The fields hold state for the
/// current run only, so each call to Run starts from a reset error count and a new start time.
/// </summary>
[GuidelineBreach(Cargo.Felles.GuidelineBreachEnum.TransactionNotPassed, "This is a 'client application' that does not create transactions.")]
public class ProgramRunnerService : AbstractService
{
	/// <summary>
	/// Trace logger for entry, exit and catch tracing. The user-facing scheduler entries go through
	/// WintidSchedulerLogger and the scheduler service instead.
	/// </summary>
	private static readonly SupportLibrary.Logging.ITraceLog Log = SupportLibrary.Logging.LogHelper.GetTraceLogger(typeof(WintidSchedulerService));

	/// <summary>
	/// One scheduler service instance per runner. It saves log entries, updates the last action
	/// shown for the host and records the last run time.
	/// </summary>
	private readonly WintidSchedulerService _wintidSchedulerService = new WintidSchedulerService();

	/// <summary>
	/// Count of non-fatal errors in the current run. Run resets it, only LogProgramExecutionError
	/// raises it, and LogProgramExecutionEnd reads it to choose between Ok and Warning.
	/// </summary>
	private int _errorCount;

	/// <summary>
	/// The program being run. Run sets it first and every routine reads it, and the yearly routines
	/// write the advanced RunDate and ProgramParameter1 back into it.
	/// </summary>
	private ProgramCargo _programCargo;

	/// <summary>
	/// Start of the current run, used to compute the run time reported in the end entry.
	/// </summary>
	private DateTime _startTime;

	[GuidelineBreach(Cargo.Felles.GuidelineBreachEnum.TransactionNotPassed, "This is a 'client program', so it doesn't pass any transactions.")]
	public void Run(ProgramCargo programCargo, DateTime runtime)
	{
		Log.TraceEntry(programCargo, runtime);
		// Resetting the count here keeps errors from an earlier run on the same instance out of
		// this run's end status.
		_errorCount = 0;
		_programCargo = programCargo;
		_startTime = DateTime.Now;
		// Created up front only for the Berfravaer branch, which reads the country setting from
		// it.
		GrunndataService grunndataService = new GrunndataService();
		// The start entry is written before dispatch, so a failing program leaves a Started entry
		// followed by a Failed one.
		LogProgramExecutionStart();
		try
		{
			switch (programCargo.ProgramName)
			{
			case "Notify managers of failed export transactions":
				RunNotifyManagersOfFailedTransactions();
				break;
			case "Employee Deadline Reminders and Warnings":
				RunSendEmployeeDeadlineEmails();
				break;
			case "Manager Deadline Reminders and Warnings":
				RunSendManagerDeadlineEmails();
				break;
			case "Beregningsprogram":
				RunCalculation();
				break;
			case "Berfravaer":
			{
				// Reads the wt_system land value and lowercases it. When no setting exists the
				// locale falls back to "norge". The string is passed unchanged to the absence
				// calculation.
				string locale = grunndataService.GetWtSystemValue(wtSystemNokkelEnum.land)?.Value.ToLower() ?? "norge";
				RunAbsenceCalculationNew(locale);
				break;
			}
			case "fravsjekk":
				RunAbsenceCheck();
				break;
			case "Årskalender":
				RunYearCalendar();
				break;
			case "Sletting av årskalender":
				RunDeleteYearCalendar();
				break;
			case "Helligdager":
				RunMovableHolidays();
				break;
			case "Sletting av helligdager":
				RunDeleteMovableHolidays();
				break;
			case "Sletting av inndata":
				RundDeleteIndata();
				break;
			case "Sletting av tidsdata":
				RunDeleteTimeData();
				break;
			case "Sletting av jobber":
				RunDeleteEndedJobs();
				break;
			case "Sletting av sluttede":
				RunDeleteEmployees();
				break;
			case "Sommer/Vintertid":
				RunSummerWinterTime();
				break;
			case "Kalender":
				RunMakeCalendar();
				break;
			case "Sletting av kalender":
				RunDeleteCalendar();
				break;
			case "Sletting av logg":
				RunDeleteWintidSchedulerLog();
				break;
			case "TESS tilbakekomst":
				RunTessAbsenceReturn();
				break;
			case "Sykeoppfølging":
				RunEndSickLeaveIncidents();
				break;
			case "Kategorivarsler":
				RunSendOutCategoryWarningEmails();
				break;
			case "Email notifications for unapproved days":
				RunSendOutEmailNotificationsForUnapprovedDays();
				break;
			case "ShiftPlan":
				RunShiftPlan();
				break;
			case "ExportToDataWareHouse":
				RunExportToDataWareHouse();
				break;
			case "ArchiveTotals":
				RunArchiveTotals();
				break;
			case "Delete at resign date":
				RunDeleteAtResigned();
				break;
			case "AML Calculation":
				RunAMLCalculation();
				break;
			case "Export to api resend unconfirmed transactions":
				RunExportToApiResendUnconfirmedTransactions();
				break;
			case "Send WEA Violation Warnings":
				RunSendAmlViolationWarnings();
				break;
			case "MPS Export":
				RunMpsExport();
				break;
			default:
			{
				// The unknown name is thrown inside the try, so the generic catch below logs it as
				// a failure and rethrows it.
				Exception ex = new Exception("Unknown Program type. No program to run.");
				Log.TraceThrow(ex);
				throw ex;
			}
			}
			// Reached only when the routine returns normally. Per-item errors recorded through
			// LogProgramExecutionError still count here and turn the end status into Warning.
			LogProgramExecutionEnd();
			// Persists RunDate and ProgramParameter1 as they are now, so a routine that advanced
			// them schedules its next run for the following year. This call is skipped on any
			// exception.
			_wintidSchedulerService.SetLastProgramRunTime(programCargo, DateTime.Now, programCargo.RunDate, programCargo.ProgramParameter1);
		}
		catch (DataCollectionStreamsOrSomeTerminalsNotReadyException ex)
		{
			Log.TraceCatch(ex);
			// This exception is logged with a fixed explanatory text instead of ex.ToString(),
			// then rethrown like any other failure.
			LogProgramExecutionFailure("Datacollection (Innles), one or more streams OR one or more terminals are offline - and this installation is not configured to allow calculation to proceed under these circumstances.");
			throw;
		}
		catch (Exception ex)
		{
			Log.TraceCatch(ex);
			LogProgramExecutionFailure(ex.ToString());
			// Rethrowing with a bare throw keeps the original stack trace for the caller.
			throw;
		}
		Log.TraceExit();
	}

	/// <summary>
	/// Resends unconfirmed export transactions registered more than ProgramParameter6 minutes ago;
	/// a value of 15 gives a cutoff of now minus 15 minutes. When the parameter is unset, the run
	/// fails.
	/// </summary>
	private void RunExportToApiResendUnconfirmedTransactions()
	{
		if (IsParameterUsed(_programCargo.ProgramParameter6))
		{
			int olderThanMinutes = _programCargo.ProgramParameter6;
			DateTime registrationDate = DateTime.Now.AddMinutes(-olderThanMinutes);
			new ExportToApiService().ReSendUnconfirmedToExternalApi(registrationDate);
			return;
		}
		Exception ex = new Exception("ProgramParameter6 must be set to the number of minutes old an unconfirmet transaction must be to be re-sent");
		Log.TraceThrow(ex);
		throw ex;
	}

	/// <summary>
	/// Returns true only when the collection service reports Running with a fresh heartbeat, every
	/// stream is running, and every terminal is either active or flagged offline for repairs. Empty
	/// stream or terminal lists pass the check.
	/// </summary>
	private bool IsDataCollectionRunning()
	{
		DataCollectionService dataCollectionService = new DataCollectionService();
		DataCollectionStatusCargo status = dataCollectionService.GetStatus();
		if (!DataCollectionIsUpAndRunning(status))
		{
			return false;
		}
		// Streams and terminals are fetched only after the status check has passed.
		Dictionary<int, StreamCargo> streams = dataCollectionService.ListStreams();
		Dictionary<string, TerminalCargo> terminals = dataCollectionService.ListTerminals();
		if (StreamsAreUpAndRunning(streams))
		{
			if (!TerminalsIsUpAndRunning(terminals))
			{
				return false;
			}
		}
		else
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// An inactive terminal counts as down unless it is flagged OfflineForRepairs, so terminals
	/// under repair do not block calculation. An empty dictionary returns true.
	/// </summary>
	public bool TerminalsIsUpAndRunning(Dictionary<string, TerminalCargo> terminals)
	{
		foreach (TerminalCargo terminal in terminals.Values)
		{
			if (!terminal.Active && !terminal.OfflineForRepairs)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Returns false at the first stream that is not running. An empty dictionary returns true.
	/// </summary>
	public bool StreamsAreUpAndRunning(Dictionary<int, StreamCargo> streams)
	{
		foreach (StreamCargo stream in streams.Values)
		{
			if (!stream.IsRunning)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// The heartbeat is stale when Heartbeat plus HeartbeatInterval seconds lies before now. A
	/// heartbeat at 10:00:00 with an interval of 60 is accepted until 10:01:00.
	/// </summary>
	public bool DataCollectionIsUpAndRunning(DataCollectionStatusCargo statusCargo)
	{
		if (statusCargo.Status != ServiceStatusEnum.Running)
		{
			return false;
		}
		if (statusCargo.Heartbeat.AddSeconds(statusCargo.HeartbeatInterval) < DateTime.Now)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Cleans up data for employees resigned as of today. Email addresses are removed for each of
	/// them, and password data only for those in nonRestrictedEmployees. A failure for one employee
	/// is logged and counted, and the loop continues.
	/// </summary>
	public void RunDeleteAtResigned()
	{
		Log.TraceEntry();
		string errorMessage = string.Empty;
		Log.Debug("Attempting to remove email addresses and delete password data for resigned emplyoees");
		EmployeeService employeeService = new EmployeeService();
		SikkerhetService sikkerhetService = new SikkerhetService();
		List<EmployeeCargo> resignedEmployees = employeeService.ListResignedEmployees(DateTime.Today);
		List<PassordInfoCargo> restrictedPasswordInfos = sikkerhetService.ListRestrictedPassordInfoCargoes();
		List<long> restrictedEmployeeIds = restrictedPasswordInfos.Select((PassordInfoCargo x) => x.EmployeeId).ToList();
		// An employee qualifies for password deletion when it still has a password, or when its id
		// is absent from the restricted password infos. With an empty password and an id in the
		// restricted list, only the email addresses are removed.
		List<EmployeeCargo> nonRestrictedEmployees = resignedEmployees.Where((EmployeeCargo x) => !string.IsNullOrEmpty(x.Password) || !restrictedEmployeeIds.Contains(x.EmployeeId)).ToList();
		int count = 0;
		// The first update passes left equal to total, so it reports zero progress before any work
		// is done.
		LogGenericProgramExecutionProgressUpdate(resignedEmployees.Count, resignedEmployees.Count);
		foreach (EmployeeCargo employee in resignedEmployees)
		{
			try
			{
				count++;
				// errorMessage is set before each step, so the catch reports which step failed for
				// which employee.
				errorMessage = $"Error removing email addresses for resigned employee external id: {employee.ExternalEmployeeId} and employee id: {employee.EmployeeId}";
				employeeService.CleanupEmailAddressesForResignedEmployee(employee.EmployeeId);
				if (nonRestrictedEmployees.Exists((EmployeeCargo emp) => emp.EmployeeId == employee.EmployeeId))
				{
					errorMessage = $"Error removing password info for resigned employee external id: {employee.ExternalEmployeeId} and employee id: {employee.EmployeeId}";
					employeeService.DeleteResignedEmployeePasswords(employee.EmployeeId);
				}
				Log.Debug($"Email addresses and passwordinfo for employeeId {employee.EmployeeId} successfully removed.");
				LogGenericProgramExecutionProgressUpdate(resignedEmployees.Count, resignedEmployees.Count - count);
			}
			catch (Exception ex)
			{
				Log.TraceCatch(errorMessage, ex);
				LogProgramExecutionError(errorMessage);
			}
		}
		Log.TraceExit();
	}

	/// <summary>
	/// Deletes one year's data, the year in ProgramParameter1, from every calendar returned by
	/// ListCalender, one calendar at a time. A failing calendar is logged, counted and skipped.
	/// </summary>
	private void RunDeleteCalendar()
	{
		Log.TraceEntry();
		int year = _programCargo.ProgramParameter1;
		Log.Debug("Attempting to delete Calendardata for all calendars with AutoOpplegg, for the year " + year);
		KalenderService kalenderService = new KalenderService();
		GeneriskIdOgVerdiListe<int, string> generiskIdOgVerdiListe = kalenderService.ListCalender();
		int count = 0;
		LogGenericProgramExecutionProgressUpdate(generiskIdOgVerdiListe.Count, generiskIdOgVerdiListe.Count);
		foreach (int calendarId in generiskIdOgVerdiListe.IDListe())
		{
			try
			{
				count++;
				kalenderService.DeleteCalenderDataForYear(calendarId, year);
				Log.Debug(string.Format("Data for Calendar {0} deleted.", calendarId));
				LogGenericProgramExecutionProgressUpdate(generiskIdOgVerdiListe.Count, generiskIdOgVerdiListe.Count - count);
			}
			catch (Exception ex)
			{
				string errorText = $"Error deleting calendardata for calendar {calendarId} on year {year}. Continuing with the next calendar.";
				Log.TraceCatch(errorText, ex);
				LogProgramExecutionError(errorText + " " + ex);
			}
		}
		// After the loop, ProgramParameter1 goes up by one and RunDate by one year, even when some
		// calendars failed. Run then persists these values.
		ProgramCargo programCargo = _programCargo;
		int programParameter = programCargo.ProgramParameter1;
		programCargo.ProgramParameter1 = programParameter + 1;
		_programCargo.RunDate = _programCargo.RunDate.AddYears(1);
		Log.TraceExit();
	}

	/// <summary>
	/// Maps shift plan events onto the scheduler log. FinishedOnePart updates progress,
	/// FailedOnePart and FailedCompletely count as errors, and FinishedCompletely and Info set the
	/// host's last action. Other event types are ignored.
	/// </summary>
	private void ShiftPlanEventHandler(ShiftPlanGenerationEvent args)
	{
		if (args.EventType == ProgressEventType.FinishedOnePart)
		{
			// ProcessedCount is turned into a remaining count because the progress helper takes a
			// total and the number left.
			LogGenericProgramExecutionProgressUpdate(args.TotalCount, args.TotalCount - args.ProcessedCount);
			return;
		}
		if (args.EventType == ProgressEventType.FailedOnePart || args.EventType == ProgressEventType.FailedCompletely)
		{
			LogProgramExecutionError(args.Message);
			return;
		}
		if (args.EventType == ProgressEventType.FinishedCompletely || args.EventType == ProgressEventType.Info)
		{
			string errorMessage = _programCargo.DisplayName + " execution yielded info: " + args.Message + ".";
			_wintidSchedulerService.UpdateLastActionOnService(_programCargo.PcName, errorMessage);
		}
	}

	/// <summary>
	/// Regenerates shift plan assignment data for the year in ProgramParameter1, with progress and
	/// failures arriving through the event subscription. The year and RunDate advance only if the
	/// regeneration returns without throwing.
	/// </summary>
	private void RunShiftPlan()
	{
		Log.TraceEntry();
		int year = _programCargo.ProgramParameter1;
		ShiftPlanService shiftPlanService = new ShiftPlanService();
		// The handler is attached to a new service instance on each run, so handlers do not pile
		// up across runs.
		shiftPlanService.ShiftPlanGenerationEventHandler += delegate(object _, ShiftPlanGenerationEvent args)
		{
			ShiftPlanEventHandler(args);
		};
		shiftPlanService.RegenerateShiftPlanAssignmentDataForYear(year);
		DateTime runDate = _programCargo.RunDate.AddYears(1);
		_programCargo.RunDate = runDate;
		_programCargo.ProgramParameter1 = year + 1;
		Log.TraceExit();
	}

	/// <summary>
	/// For each employee, stores the sick child result for the year in ProgramParameter1 as a
	/// history row. For employees whose sick child count is Calculated, it also recomputes
	/// SickChildDays from the registered children and sole custody and saves the employee. There is
	/// no per-employee catch, so one failure ends the run before the year advances.
	/// </summary>
	private void RunArchiveTotals()
	{
		Log.TraceEntry();
		int calendarYear = _programCargo.ProgramParameter1;
		int count = 0;
		EmployeeService employeeService = new EmployeeService();
		EmployeeHistoryService employeeHistoryService = new EmployeeHistoryService();
		List<EmployeeCargo> employees = employeeService.ListEmployees();
		LogGenericProgramExecutionProgressUpdate(employees.Count, employees.Count);
		foreach (EmployeeCargo employee in employees)
		{
			KeyValueCargo<double, VisningsModusEnum> sickChildResult = new ResultatService().GetSickChildResult(employee, null);
			// The history row gets the employee, the year, the result's display mode cast to int
			// and the result's double key.
			EmployeeHistoryCargo employeeHistory = new EmployeeHistoryCargo(employee.EmployeeId, calendarYear, (int)sickChildResult.Value, sickChildResult.Key);
			employeeHistoryService.InsertEmployeeHistory(employeeHistory);
			if (employee.SickChildCountedInHours == SickChildCountedInHoursEnum.Calculated)
			{
				EmployeeChildrenService employeeChildrenService = new EmployeeChildrenService();
				List<EmployeeChildrenCargo> employeeChildrens = employeeChildrenService.ListEmployeeChildrens(employee.EmployeeId);
				employee.SickChildDays = employeeChildrenService.CalculateSickChildCount(new RelationCargoList<EmployeeChildrenCargo>(employeeChildrens), employee.SoleCustody);
				employeeService.SaveEmployee(employee, "WinTidScheduler");
			}
			count++;
			Log.Debug($"Employee {employee.EmployeeId} sick child data generated.");
			LogGenericProgramExecutionProgressUpdate(employees.Count, employees.Count - count);
		}
		// Advancing happens only after all employees are processed, so the next run archives the
		// following year.
		DateTime runDate = _programCargo.RunDate.AddYears(1);
		_programCargo.RunDate = runDate;
		_programCargo.ProgramParameter1 = calendarYear + 1;
	}

	/// <summary>
	/// Runs the AML calculation for all employees up to yesterday and logs the succeeded and failed
	/// counts with the elapsed time. Failed employees are only logged and are not added to
	/// _errorCount, so they do not change the end status.
	/// </summary>
	private void RunAMLCalculation()
	{
		Log.TraceEntry();
		DateTime calculationEndDate = DateTime.Today.AddDays(-1.0);
		Log.Debug("Running AML calculation. Ignoring any position id limitations and calculating all of them.");
		Stopwatch stopwatch = new Stopwatch();
		stopwatch.Start();
		AMLCalculationService aMLCalculationService = new AMLCalculationService(calculationEndDate);
		var (succeeded, failed) = aMLCalculationService.CalculateAll();
		stopwatch.Stop();
		Log.Info($"AML Calculation completed. {succeeded.Count} employees calculated OK, {failed.Count} employees failed. Calculation took {stopwatch.Elapsed}");
		Log.TraceExit();
	}

	/// <summary>
	/// Generates and saves one year of data, the year in ProgramParameter1, for each calendar whose
	/// KalAutogenerering is not 0. Skipped calendars still raise count but do not send a progress
	/// update.
	/// </summary>
	private void RunMakeCalendar()
	{
		Log.TraceEntry();
		int year = _programCargo.ProgramParameter1;
		KalenderService kalenderService = new KalenderService();
		GeneriskIdOgVerdiListe<int, string> generiskIdOgVerdiListe = kalenderService.ListCalender();
		int count = 0;
		LogGenericProgramExecutionProgressUpdate(generiskIdOgVerdiListe.Count, generiskIdOgVerdiListe.Count);
		foreach (int calendarId in generiskIdOgVerdiListe.IDListe())
		{
			try
			{
				count++;
				KalenderCargo kalender = kalenderService.GetKalender(calendarId);
				if (kalender.KalAutogenerering == 0)
				{
					Log.Debug($"Skipping calendar {calendarId} since KalAutogenerering = 0.");
					continue;
				}
				// Cycle types 0 and 1 are fetched separately, and both go to the generator
				// together with the calendar.
				List<KalSyklusCargo> kalenderCycle = kalenderService.GetKalenderCycle(calendarId, 0);
				List<KalSyklusCargo> kalenderSummerCycle = kalenderService.GetKalenderCycle(calendarId, 1);
				// dato starts at the calendar's start date and is passed by ref, so the generator
				// may move it while building the year.
				DateTime dato = kalender.KalStartDato;
				List<KalenderDataCargo> dataForKalender = kalenderService.GenerateCalenderForGivenYear(year, kalender, kalenderCycle, kalenderSummerCycle, ref dato);
				Log.Debug($"Data for Calendar {calendarId} generated.");
				kalenderService.SaveKalendarData(dataForKalender, calendarId, year);
				Log.Debug($"Data for Calendar {calendarId} saved.");
				LogGenericProgramExecutionProgressUpdate(generiskIdOgVerdiListe.Count, generiskIdOgVerdiListe.Count - count);
				Log.TraceExit();
			}
			catch (Exception ex)
			{
				string errorText = $"Error generating/saving calendar with {calendarId}. Continuing with the next calendar.";
				Log.TraceCatch(errorText, ex);
				LogProgramExecutionError(errorText + " " + ex);
			}
		}
		// The year and RunDate advance once after all calendars, whether or not some of them
		// failed.
		DateTime runDate = _programCargo.RunDate.AddYears(1);
		_programCargo.RunDate = runDate;
		_programCargo.ProgramParameter1 = year + 1;
	}

	/// <summary>
	/// Saves one output data command, addressed to "XX", that carries the next summer/winter time
	/// switch date computed from the current time.
	/// </summary>
	private void RunSummerWinterTime()
	{
		string terminalStringSummerWinterTime = GetTerminalStringSummerWinterTime(DateTime.Now);
		DataCollectionService dataCollectionService = new DataCollectionService();
		UtDataCommandCargo utDataCommandCargo = new UtDataCommandCargo
		{
			Data = terminalStringSummerWinterTime,
			TerminalAddress = "XX"
		};
		dataCollectionService.SaveUtDataCommand(utDataCommandCargo);
	}

	/// <summary>
	/// Picks the next switch date: the last Sunday of March this year, otherwise the last Sunday of
	/// October, otherwise the last Sunday of March next year. The result is the fixed prefix, the
	/// date as MMdd, then "00". A switch on the 28th of March yields a string ending in "032800".
	/// </summary>
	public string GetTerminalStringSummerWinterTime(DateTime thisDate)
	{
		DateTime switchDate;
		DateTime marchDate = new DateTime(thisDate.Year, 3, 31);
		DateTime octoberDate = new DateTime(thisDate.Year, 10, 31);
		marchDate = GetLastSundayInMarch(marchDate);
		octoberDate = GetLastSundayInOctober(octoberDate);
		// thisDate carries a time of day while the switch dates sit at midnight. On the switch
		// Sunday itself, any moment after midnight already selects the later switch date.
		if (thisDate <= marchDate)
		{
			switchDate = marchDate;
		}
		else if (thisDate <= octoberDate)
		{
			switchDate = octoberDate;
		}
		else
		{
			switchDate = new DateTime(thisDate.AddYears(1).Year, 3, 31);
			switchDate = GetLastSundayInMarch(switchDate);
		}
		return ">3E01" + switchDate.ToString("MMdd") + "00";
	}

	/// <summary>
	/// Walks back one day at a time from the 31st until it reaches a Sunday, at most six steps. If
	/// the 31st is a Wednesday, the result is the 28th.
	/// </summary>
	private static DateTime GetLastSundayInOctober(DateTime octoberDate)
	{
		while (octoberDate.DayOfWeek != DayOfWeek.Sunday)
		{
			octoberDate = octoberDate.AddDays(-1.0);
		}
		return octoberDate;
	}

	/// <summary>
	/// Same backward walk from the 31st of March. If the 31st is already a Sunday, it is returned
	/// unchanged.
	/// </summary>
	private static DateTime GetLastSundayInMarch(DateTime marchDate)
	{
		while (marchDate.DayOfWeek != DayOfWeek.Sunday)
		{
			marchDate = marchDate.AddDays(-1.0);
		}
		return marchDate;
	}

	/// <summary>
	/// Runs the absence warning over all employee ids in the groups that Batch(100) produces. Any
	/// exception stops the remaining groups and counts as a single error, while the run itself
	/// still completes.
	/// </summary>
	private void RunAbsenceCheck()
	{
		try
		{
			AnsattService ansattService = new AnsattService();
			List<long> allEmployeesId = ansattService.ListAlleAnsatte().KeyValueDictionary.Keys.ToList();
			AbsenceWarningService absenseWarningService = new AbsenceWarningService();
			foreach (IEnumerable<long> employeeIdBatch in allEmployeesId.Batch(100))
			{
				absenseWarningService.PerformAbsenceWarning(employeeIdBatch.ToList());
			}
		}
		catch (Exception ex)
		{
			Log.TraceCatch("Error generating absence check", ex);
			LogProgramExecutionError("Error generating absence check " + ex);
		}
	}

	/// <summary>
	/// Returns true when calculation may skip the data collection check: when no terminal other
	/// than "XX" exists, or when prog_termsjekk is unset or "0". A value of "1" requires the check,
	/// and any other value throws WinTidApplicationException, which fails the run.
	/// </summary>
	private static bool ShouldDoCalculationEvenIfDataCollectionOrStreamsOrTerminalsAreNotReady()
	{
		GrunndataService grunndataService = new GrunndataService();
		if (!AnyTerminalsBesideXXExists())
		{
			return true;
		}
		return grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.prog_termsjekk) switch
		{
			null => true, 
			"0" => true, 
			"1" => false, 
			var otherValue => throw new WinTidApplicationException("prog_termsjekk contains an illegal value: " + otherValue), 
		};
	}

	/// <summary>
	/// Addresses are compared upper-cased, so "xx" also counts as the "XX" address. The loop visits
	/// every terminal even after it finds a match.
	/// </summary>
	private static bool AnyTerminalsBesideXXExists()
	{
		bool result = false;
		DataCollectionService dataCollectionService = new DataCollectionService();
		foreach (TerminalCargo terminal in dataCollectionService.ListTerminals().Values)
		{
			if (!(terminal.Address.ToUpper() == "XX"))
			{
				result = true;
			}
		}
		return result;
	}

	/// <summary>
	/// Routes per-item errors into LogProgramExecutionError so they are counted. The calculation
	/// manager's Error event also uses it as its handler.
	/// </summary>
	private void ErrorProcessingEmployee(object sender, CalculationErrorEventArgs e)
	{
		LogProgramExecutionError(e.ToString());
	}

	/// <summary>
	/// Calculates absence for each employee that has positions, unless that employee's calculation
	/// is behind: an employee whose first uncalculated day is before today is skipped and counted.
	/// Per-employee exceptions are counted and the loop continues, while failures while loading the
	/// shared lookup data are rethrown and fail the run.
	/// </summary>
	private void RunAbsenceCalculationNew(string locale)
	{
		// Because of short-circuit evaluation, the live data collection check runs only when the
		// configuration requires it.
		if (ShouldDoCalculationEvenIfDataCollectionOrStreamsOrTerminalsAreNotReady() || IsDataCollectionRunning())
		{
			EmployeeService employeeService = new EmployeeService();
			AbsenceCalculationService absenceCalculationService = new AbsenceCalculationService();
			GrunndataService grunndataService = new GrunndataService();
			FravaerskodeService fravaerskodeService = new FravaerskodeService();
			BeregningService beregningService = new BeregningService();
			int anytimeAbsenceId = 0;
			int reducedPosAbsenceId = 0;
			int notCalculatedCount = 0;
			try
			{
				Log.Debug("RunAbsenceCalculation - calculating all employees");
				List<EmployeeCargo> employeeList = employeeService.GetEmployeeList();
				List<EmployeePositionCargo> allAbsenceCalculatedPositions = employeeService.ListAllPositions();
				Dictionary<EgenmeldingsTypeEnum, AbsenceCheckCargo> absenceCheckSettingCargos = AbsenceCheckHelper.GetAbsenceCheckSettingCargos();
				List<WtSystemCargo> absenceCodeMappings = AbsenceCalculationService.GetAbsenceCodeMappings();
				WtSystemCargo vacationCodeMapping = absenceCodeMappings.Find((WtSystemCargo d) => d.Key == wtSystemNokkelEnum.ferie_kode.ToString());
				if (vacationCodeMapping != null)
				{
					// The vacation absence id is the configured ferie_kode plus 1000, so a value
					// of 5 gives 1005. A non-numeric value throws and fails the run through the
					// outer catch.
					anytimeAbsenceId = int.Parse(vacationCodeMapping.Value) + 1000;
				}
				WtSystemCargo unpaidVacationCodeMapping = absenceCodeMappings.Find((WtSystemCargo d) => d.Key == wtSystemNokkelEnum.vacation_without_pay.ToString());
				if (unpaidVacationCodeMapping != null)
				{
					// The same offset applies to vacation without pay. When a mapping is missing,
					// the id stays 0.
					reducedPosAbsenceId = int.Parse(unpaidVacationCodeMapping.Value) + 1000;
				}
				// Absence codes and holidays are loaded once and shared by all employees in the
				// loop.
				GeneriskIdOgCargoListe<int, FravaerskodeCargo> allAbsencecodes = fravaerskodeService.ListAbsenceCode();
				RelationCargoList<HolidaysCargo> allHolidays = grunndataService.GetAllHolidays();
				foreach (EmployeeCargo employee in employeeList)
				{
					try
					{
						if (allAbsenceCalculatedPositions != null)
						{
							List<EmployeePositionCargo> employeeEmployeePositions = allAbsenceCalculatedPositions.Where((EmployeePositionCargo pos) => pos.EmployeeId == employee.EmployeeId).ToList();
							if (employeeEmployeePositions.Any())
							{
								List<long> positionIds = employeeEmployeePositions.Select((EmployeePositionCargo pos) => pos.PositionId).ToList();
								DateTime firstDayNotCalculated = beregningService.FindFirstDayNotCalculated(positionIds);
								// The minimum-date constant is excluded from the comparison. Only
								// a real date before today marks the employee as behind, so its
								// absence is not calculated in this run.
								if (firstDayNotCalculated < DateTime.Today && firstDayNotCalculated != global::SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
								{
									string firstDayText = DataHelper.ConvertToShortDateTimeString(firstDayNotCalculated);
									string warning = "Not all days have been successfully calculated, first date not calculated for employee " + $"{employee.ExternalEmployeeId} is {firstDayText}";
									notCalculatedCount++;
									// Per-employee warnings are saved only in debug mode.
									// Otherwise a single summary carrying the count is saved after
									// the loop.
									if (Log.IsDebugEnabled)
									{
										WintidSchedulerLogger.Log.Debug(warning);
										WintidSchedulerLogCargo entryCargo = CreateSchedulerLogCargo(LogStatusEnum.Warning, warning);
										_wintidSchedulerService.SaveLogEntry(entryCargo);
									}
								}
								else
								{
									absenceCalculationService.CalculateAbsenceFromScheduler(employee, employeeEmployeePositions, locale, absenceCheckSettingCargos, anytimeAbsenceId, reducedPosAbsenceId, allAbsencecodes, allHolidays, absenceCodeMappings);
								}
							}
						}
					}
					catch (Exception exception)
					{
						WintidSchedulerLogger.Log.TraceCatch($"Exception caught while attempting to calculate absence on employee {employee.ExternalEmployeeId}", exception);
						string error = $"Error while attempting to calculate absence on employee {employee.ExternalEmployeeId}: {exception}";
						ErrorProcessingEmployee(this, new CalculationErrorEventArgs(-1, error, employee.ExternalEmployeeId));
					}
				}
				if (notCalculatedCount > 0 && !Log.IsDebugEnabled)
				{
					string summary = $"Found {notCalculatedCount} not calculated positions when running absence calcuation. Run scheduler in debug mode for further information";
					WintidSchedulerLogger.Log.Info(summary);
					WintidSchedulerLogCargo summaryEntryCargo = CreateSchedulerLogCargo(LogStatusEnum.Warning, summary);
					_wintidSchedulerService.SaveLogEntry(summaryEntryCargo);
				}
			}
			catch (Exception exception)
			{
				Log.Debug("Could not start absence calculation", exception);
				throw;
			}
		}
		else
		{
			DataCollectionStreamsOrSomeTerminalsNotReadyException ex = new DataCollectionStreamsOrSomeTerminalsNotReadyException("Datacollection is not running, or some streams are not online, or some terminals are not online. Therefore, We cannot process this program now.");
			Log.TraceThrow(ex);
			throw ex;
		}
	}

	/// <summary>
	/// Calculates all positions active two days before today, up to yesterday, behind the same data
	/// collection gate as the absence calculation. Per-position errors arrive through the Error
	/// event and are counted.
	/// </summary>
	private void RunCalculation()
	{
		Log.TraceEntry();
		if (ShouldDoCalculationEvenIfDataCollectionOrStreamsOrTerminalsAreNotReady() || IsDataCollectionRunning())
		{
			Log.Debug("Running .net based calculation. ignoring any position id limitations and calculating all of them.");
			Stopwatch stopwatch = new Stopwatch();
			stopwatch.Start();
			EmployeeService employeeService = new EmployeeService();
			CalculationManager calculationManager = new CalculationManager(employeeService.ListPositionsThatAreActiveOnGivenDate(DateTime.Today.AddDays(-2.0)), DateTime.Today.AddDays(-1.0), null, doAdvancedProcessing: false);
			calculationManager.Error += ErrorProcessingEmployee;
			var (succeeded, failed) = calculationManager.CalculateAllChains();
			stopwatch.Stop();
			Log.Info($"Calculation completed. {succeeded.Count} positions calculated OK, {failed.Count} positions failed. Calculation took {stopwatch.Elapsed}");
		}
		else
		{
			DataCollectionStreamsOrSomeTerminalsNotReadyException ex = new DataCollectionStreamsOrSomeTerminalsNotReadyException("Datacollection is not running, or some streams are not online, or some terminals are not online. Therefore, We cannot process this program now.");
			Log.TraceThrow(ex);
			throw ex;
		}
		Log.TraceExit();
	}

	/// <summary>
	/// Passes CalculationEventArgs on to the progress update that is worded in employees.
	/// </summary>
	private void ProgressUpdate(CalculationEventArgs e)
	{
		LogProgramExecutionProgressUpdate(e.NumberOfEmployeesTotal, e.NumberOfEmployeesLeft);
	}

	/// <summary>
	/// When ant_dager_sluttet is set, the cutoff becomes that many days before now and the
	/// passed-in date is ignored. When it is unset, the passed-in date is returned unchanged. A
	/// non-numeric value throws.
	/// </summary>
	private static DateTime UpdateEndedDateFromWtSystem(DateTime endedDate)
	{
		GrunndataService grunndataService = new GrunndataService();
		DateTime result = endedDate;
		string daysText = grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.ant_dager_sluttet);
		if (daysText == null)
		{
			return result;
		}
		// A value of "90" returns the current time minus 90 days, with the time of day included.
		int days = int.Parse(daysText);
		return DateTime.Now.AddDays(-days);
	}

	/// <summary>
	/// int.MinValue marks an unset integer parameter. Any other value, including 0 and negatives,
	/// counts as set.
	/// </summary>
	private static bool IsParameterUsed(int parameter)
	{
		return parameter != int.MinValue;
	}

	/// <summary>
	/// Deletes employees resigned before a cutoff: ProgramParameter6 days before now when set, else
	/// the ant_dager_sluttet setting, else DateTime.MaxValue is passed on unchanged. Each failure
	/// is counted and the loop continues, and a summary entry is saved only when at least one
	/// delete succeeded.
	/// </summary>
	private void RunDeleteEmployees()
	{
		DateTime endedDate = DateTime.MaxValue;
		if (IsParameterUsed(_programCargo.ProgramParameter6))
		{
			endedDate = DateTime.Now.AddDays(-_programCargo.ProgramParameter6);
		}
		else
		{
			endedDate = UpdateEndedDateFromWtSystem(endedDate);
		}
		int deletedCount = 0;
		EmployeeService employeeService = new EmployeeService();
		List<EmployeeCargo> resignedEmployees = employeeService.ListResignedEmployees(endedDate);
		foreach (EmployeeCargo employee in resignedEmployees)
		{
			// Declared outside the try so the catch can name the employee.
			long externalEmployeeId = 0L;
			try
			{
				externalEmployeeId = employee.ExternalEmployeeId;
				employeeService.DeleteEmployee(employee.EmployeeId);
				deletedCount++;
			}
			catch (Exception exception)
			{
				Log.TraceCatch($"Exception caught while attempting to delete employee {externalEmployeeId}", exception);
				string error = $"Error while attempting to delete employee {externalEmployeeId}: {exception}";
				ErrorProcessingEmployee(this, new CalculationErrorEventArgs(-1, error, externalEmployeeId));
			}
		}
		if (deletedCount > 0)
		{
			// The log lists the external ids of every listed employee, including any whose delete
			// failed, while deletedCount counts only the successful deletes.
			List<long> employeeExtIds = resignedEmployees.Select((EmployeeCargo emp) => emp.ExternalEmployeeId).ToList();
			string message = string.Format(Resources.WinTid.WinTid_Scheduler_EmployeesDeleted, deletedCount, string.Join(", ", employeeExtIds));
			WintidSchedulerLogCargo entryCargo = CreateSchedulerLogCargo(LogStatusEnum.Ok, message);
			_wintidSchedulerService.SaveLogEntry(entryCargo);
			WintidSchedulerLogger.Log.Info(message);
		}
	}

	/// <summary>
	/// Deletes ended jobs older than ProgramParameter6 days, for example 30 gives now minus 30
	/// days. The run fails when the parameter is unset.
	/// </summary>
	private void RunDeleteEndedJobs()
	{
		if (IsParameterUsed(_programCargo.ProgramParameter6))
		{
			int olderThanDays = _programCargo.ProgramParameter6;
			DateTime olderThan = DateTime.Now.AddDays(-olderThanDays);
			int activityReportCategory = 1;
			JobbService jobbService = new JobbService();
			jobbService.DeleteOldEndedJobs(olderThan, activityReportCategory);
			return;
		}
		Exception ex = new Exception("ProgramParameter6 was equal to int.minvalue. It must be set.");
		Log.TraceThrow(ex);
		throw ex;
	}

	/// <summary>
	/// Deletes time data older than ProgramParameter6 days. Deletion is table-wise when the
	/// del_timedate_tbl setting is enabled and per position otherwise, and afterwards the day after
	/// the cutoff is recorded in time_data_oldest.
	/// </summary>
	private void RunDeleteTimeData()
	{
		if (IsParameterUsed(_programCargo.ProgramParameter6))
		{
			GrunndataService grunndataService = new GrunndataService();
			WtSystemCargo deleteByTableSetting = grunndataService.GetWtSystemValue(wtSystemNokkelEnum.del_timedate_tbl);
			WtSystemCargo oldestTimeDataSetting = grunndataService.GetWtSystemValue(wtSystemNokkelEnum.time_data_oldest);
			int deleteOlderThanDays = _programCargo.ProgramParameter6;
			DateTime cutoffDate = DateTime.Today.AddDays(-deleteOlderThanDays);
			if (deleteByTableSetting?.Enabled ?? false)
			{
				RunDeleteTimeDataByTable(cutoffDate);
			}
			else
			{
				RunDeleteTimeDataByEmployee(cutoffDate);
			}
			// The oldest kept day is the day after the cutoff. With ProgramParameter6 set to 30,
			// the cutoff is today minus 30 days and time_data_oldest becomes today minus 29,
			// written as yyyy-MM-dd.
			DateTime date = cutoffDate.AddDays(1.0);
			try
			{
				// The stored date only moves forward, and an existing later value is kept. A
				// stored value not in yyyy-MM-dd makes ParseExact throw, which is logged and
				// rethrown after the deletion has already happened.
				if (string.IsNullOrEmpty(oldestTimeDataSetting?.Value))
				{
					oldestTimeDataSetting = new WtSystemCargo(wtSystemNokkelEnum.time_data_oldest, date.ToString("yyyy-MM-dd"));
					grunndataService.SaveWtSystemValue(oldestTimeDataSetting);
				}
				else if (DateTime.ParseExact(oldestTimeDataSetting.Value, "yyyy-MM-dd", CultureInfo.InvariantCulture) < date)
				{
					oldestTimeDataSetting.Value = date.ToString("yyyy-MM-dd");
					grunndataService.SaveWtSystemValue(oldestTimeDataSetting);
				}
			}
			catch (Exception exception)
			{
				Log.Error("WintidScheduler RunDeleteTimeData has deleted time data, but failed to update the wt_system variable " + $"for time_data_oldest which should have been set to {date}. This might affect calculation.", exception);
				throw;
			}
		}
		else
		{
			Exception ex = new Exception("ProgramParameter6 was equal to int.minvalue. It must be set.");
			Log.TraceThrow(ex);
			throw ex;
		}
	}

	/// <summary>
	/// Deletes time data from the earliest date up to deleteToDate for every position, deleted ones
	/// included, then deletes periods up to the same date. A failure for one position is counted,
	/// reported with its position id, and the loop continues.
	/// </summary>
	private void RunDeleteTimeDataByEmployee(DateTime deleteToDate)
	{
		AnsattService ansattService = new AnsattService();
		EmployeeService employeeService = new EmployeeService();
		List<EmployeePositionCargo> positions = employeeService.ListAllPositions(includeDeleted: true);
		int processedCount = 0;
		CalculationEventArgs e = new CalculationEventArgs(positions.Count, positions.Count);
		ProgressUpdate(e);
		foreach (EmployeePositionCargo position in positions)
		{
			try
			{
				ansattService.SlettPeriodeTidsdataForAnsatt(position.PositionId, DateTime.MinValue, deleteToDate, deleteEmployeeData: true, null);
			}
			catch (Exception ex)
			{
				Log.Debug($"Error processing employee {position.PositionId}. Continuing with the next employee.", ex);
				ErrorProcessingEmployee(this, new CalculationErrorEventArgs(-1, ex.ToString(), position.PositionId));
			}
			processedCount++;
			e = new CalculationEventArgs(positions.Count, positions.Count - processedCount);
			ProgressUpdate(e);
		}
		PeriodService periodService = new PeriodService();
		periodService.DeletePeriods(deleteToDate);
	}

	/// <summary>
	/// Deletes time data for all employees in one call, from the library's minimum-date constant up
	/// to deleteToDate.
	/// </summary>
	private static void RunDeleteTimeDataByTable(DateTime deleteToDate)
	{
		Log.Debug("Starting Deletion of time data by table.");
		AnsattService ansattService = new AnsattService();
		try
		{
			ansattService.SlettPeriodeTidsdataForAlleAnsatte(global::SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID1900(), deleteToDate);
		}
		catch (Exception ex)
		{
			// Failures during table-wise deletion are rethrown, so they fail the run and stop the
			// wt_system date update in the caller.
			Log.Debug("Error during deletion of time data", ex);
			throw;
		}
	}

	/// <summary>
	/// Deletes indata older than ProgramParameter6 days. This is the same unset test as
	/// IsParameterUsed, written inline.
	/// </summary>
	private void RundDeleteIndata()
	{
		if (_programCargo.ProgramParameter6 != int.MinValue)
		{
			InndataService inndataService = new InndataService();
			int olderThanDays = _programCargo.ProgramParameter6;
			DateTime olderThan = DateTime.Now.AddDays(-olderThanDays);
			inndataService.DeleteIndataLessThanGivenDate(olderThan);
			return;
		}
		Exception ex = new Exception("ProgramParameter6 was equal to int.minvalue. It must be set.");
		Log.TraceThrow(ex);
		throw ex;
	}

	/// <summary>
	/// Deletes planned holidays from the 1st of January to the 31st of December of the year in
	/// ProgramParameter1. It then moves the program to the next year and also stamps LastRun.
	/// </summary>
	private void RunDeleteMovableHolidays()
	{
		if (IsParameterUsed(_programCargo.ProgramParameter1))
		{
			GrunndataService grunndataService = new GrunndataService();
			int year = _programCargo.ProgramParameter1;
			DateTime fromDate = new DateTime(year, 1, 1);
			DateTime toDate = new DateTime(year, 12, 31);
			DateTime runDate = _programCargo.RunDate.AddYears(1);
			grunndataService.DeleteFromPlannedHoliday(fromDate, toDate);
			_programCargo.ProgramParameter1 = year + 1;
			_programCargo.RunDate = runDate;
			_programCargo.LastRun = DateTime.Now;
			return;
		}
		Exception ex = new Exception("ProgramParameter1 was equal to int.minvalue. It must be set.");
		Log.TraceThrow(ex);
		throw ex;
	}

	/// <summary>
	/// Deletes the year calendar for ProgramParameter1. On failure the error is counted and the
	/// year stays the same, while RunDate still moves a year on, so the same year is tried again at
	/// the next run.
	/// </summary>
	private void RunDeleteYearCalendar()
	{
		if (IsParameterUsed(_programCargo.ProgramParameter1))
		{
			GrunndataService grunndataService = new GrunndataService();
			int yearToRemove = _programCargo.ProgramParameter1;
			try
			{
				grunndataService.DeleteFromYearCalendar(yearToRemove);
				_programCargo.ProgramParameter1++;
			}
			catch (Exception)
			{
				LogProgramExecutionError("Error: Could not delete data for year  " + yearToRemove + " since there are related data");
			}
			_programCargo.RunDate = _programCargo.RunDate.AddYears(1);
			return;
		}
		Exception ex = new Exception("ProgramParameter1 was equal to int.minvalue. It must be set.");
		Log.TraceThrow(ex);
		throw ex;
	}

	/// <summary>
	/// Clears the year's planned holidays, then plans fixed holidays before movable ones for that
	/// year. It advances to the next year only if all three calls returned.
	/// </summary>
	private void RunMovableHolidays()
	{
		if (IsParameterUsed(_programCargo.ProgramParameter1))
		{
			GrunndataService grunndataService = new GrunndataService();
			DateTime fromDate = new DateTime(_programCargo.ProgramParameter1, 1, 1);
			DateTime toDate = new DateTime(_programCargo.ProgramParameter1, 12, 31);
			grunndataService.DeleteFromPlannedHoliday(fromDate, toDate);
			int nextYear = _programCargo.ProgramParameter1 + 1;
			DateTime runDate = _programCargo.RunDate.AddYears(1);
			grunndataService.HolidayPlanningFixed(_programCargo.ProgramParameter1);
			grunndataService.HolidayPlanningMoveable(_programCargo.ProgramParameter1);
			_programCargo.ProgramParameter1 = nextYear;
			_programCargo.RunDate = runDate;
			return;
		}
		Exception ex = new Exception("ProgramParameter1 was equal to int.minvalue. It must be set.");
		Log.TraceThrow(ex);
		throw ex;
	}

	/// <summary>
	/// Plans the year in ProgramParameter1, then advances the year and RunDate once YearPlanning
	/// has returned.
	/// </summary>
	private void RunYearCalendar()
	{
		GrunndataService grunndataService = new GrunndataService();
		DateTime runDate = _programCargo.RunDate.AddYears(1);
		int programParameter = _programCargo.ProgramParameter1 + 1;
		grunndataService.YearPlanning(_programCargo.ProgramParameter1);
		_programCargo.ProgramParameter1 = programParameter;
		_programCargo.RunDate = runDate;
	}

	/// <summary>
	/// Clears the scheduler log, then deletes log table rows registered before 30 days ago.
	/// </summary>
	private void RunDeleteWintidSchedulerLog()
	{
		_wintidSchedulerService.DeleteWintidSchedulerLog();
		DateTime registrationDate = DateTime.Today.AddDays(-30.0);
		_wintidSchedulerService.DeleteLoggTable(registrationDate);
	}

	/// <summary>
	/// For planned absences found from today, computes each employee's expected return date and
	/// writes it as a status record. Failures go only to the debug log and are not counted as
	/// errors.
	/// </summary>
	private void RunTessAbsenceReturn()
	{
		Log.TraceEntry();
		DateTime date = DateTime.Today;
		RegistreringService registreringService = new RegistreringService();
		FravaersPlanService plannedAbsenceServer = new FravaersPlanService();
		List<FravaersPlanCargo> plannedAbsenceCargos = plannedAbsenceServer.ListPlannedAbsenceWithAnsattAvvikByStartDate(null, date);
		for (int i = 0; i < plannedAbsenceCargos.Count; i++)
		{
			FravaersPlanCargo fravaersPlanCargo = plannedAbsenceCargos[i];
			long ansattNr = fravaersPlanCargo.AnsattNr;
			try
			{
				Log.Debug($"Attempting to update TESS return date for employee No {ansattNr}");
				bool returnDateFound = false;
				DateTime returnDate = global::SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
				int absenceNumber = 0;
				FravaersPlanCargo tempFravaersPlanCargo = null;
				// The employee's own absences are listed again so the whole chain starting today
				// can be walked.
				List<FravaersPlanCargo> absences = plannedAbsenceServer.ListPlannedAbsenceWithAnsattAvvikByStartDate(ansattNr, date);
				foreach (FravaersPlanCargo absence in absences)
				{
					absenceNumber++;
					// The return date comes from the last absence in the chain, or from the first
					// gap longer than one working-day step.
					if (absences.Count == 1 || (absenceNumber == absences.Count && !returnDateFound))
					{
						if (absence.TilDato != global::SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
						{
							int daysToNextWorkday = NextAbsenceIntervalForTess(absence.TilDato);
							returnDate = absence.TilDato.AddDays(daysToNextWorkday);
						}
					}
					else if (tempFravaersPlanCargo != null && !returnDateFound)
					{
						int daysToNextWorkday = NextAbsenceIntervalForTess(tempFravaersPlanCargo.TilDato);
						// A gap breaks the chain when the days between one absence's end and the
						// next one's start exceed the step to the next workday. An absence ending
						// on a Friday (step 3) followed by one starting on Monday stays a chain;
						// one starting on Tuesday gives a return date on Monday.
						if ((absence.FraDato - tempFravaersPlanCargo.TilDato).Days > daysToNextWorkday)
						{
							returnDate = tempFravaersPlanCargo.TilDato.AddDays(daysToNextWorkday);
							returnDateFound = true;
						}
					}
					tempFravaersPlanCargo = absence;
				}
				// Nothing is written when no return date was found, as when the only or last
				// absence has the minimum-date TilDato.
				if (returnDate != global::SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
				{
					AnsattStatusCargo ansattStatusCargo = registreringService.HentAnsattStatus(ansattNr);
					// A status with StempType "B1" is left unchanged. Otherwise it is rewritten
					// with type "B5", the absence code, the return date and the absence start, and
					// is marked as not sent.
					if (ansattStatusCargo.StempType != "B1")
					{
						ansattStatusCargo.AnsattNr = ansattNr;
						ansattStatusCargo.Sendt = 0;
						ansattStatusCargo.StempType = "B5";
						ansattStatusCargo.StempKode = fravaersPlanCargo.FravaerskodeId;
						ansattStatusCargo.ReturDato = returnDate;
						ansattStatusCargo.DatoTid = fravaersPlanCargo.FraDato;
						registreringService.LagreAnsattStatus(ansattStatusCargo);
						Log.Debug($"Absence status updated for employee No {ansattNr}");
					}
				}
			}
			catch (Exception ex)
			{
				Log.Debug($"Could not update absence status for employee No {ansattNr}", ex);
			}
		}
		Log.TraceExit();
	}

	/// <summary>
	/// Ends sick leave incidents first, then sends the checkpoint notifications.
	/// </summary>
	private static void RunEndSickLeaveIncidents()
	{
		SickLeaveService sickLeaveService = new SickLeaveService();
		EmailNotifierManager emailNotifierManager = new EmailNotifierManager();
		sickLeaveService.SluttSykefravaer();
		emailNotifierManager.SendOutEmailNotificationsForSickLeaveIncidentCheckpoints();
	}

	/// <summary>
	/// Only transactions rejected by the external system trigger emails to managers.
	/// </summary>
	private static void RunNotifyManagersOfFailedTransactions()
	{
		ExportToApiService exportToApiService = new ExportToApiService();
		exportToApiService.SendEmailsToManagersOfTransactionsWithStatuses(new List<ExportToApiRowStatusEnum>
		{
			ExportToApiRowStatusEnum.RejectedByExternalSystem
		});
	}

	private static void RunSendEmployeeDeadlineEmails()
	{
		ReminderService reminderService = new ReminderService();
		reminderService.SendEmployeeDeadlineEmails();
	}

	private static void RunSendManagerDeadlineEmails()
	{
		ReminderService reminderService = new ReminderService();
		reminderService.SendManagerDeadlineEmails();
	}

	private static void RunSendOutCategoryWarningEmails()
	{
		EmailNotifierManager emailNotifierManager = new EmailNotifierManager();
		emailNotifierManager.SendOutEmailNotificationsForCategoryWarnings();
	}

	/// <summary>
	/// Both parameters are strings read with int.Parse. An empty one fails the run with the message
	/// below, and a non-numeric one fails it with a FormatException.
	/// </summary>
	private void RunSendOutEmailNotificationsForUnapprovedDays()
	{
		if (!string.IsNullOrEmpty(_programCargo.ProgramParameter7) && !string.IsNullOrEmpty(_programCargo.ProgramParameter8))
		{
			EmailNotifierManager emailNotifierManager = new EmailNotifierManager();
			emailNotifierManager.SendOutEmailNotificationsForUnapprovedDays(int.Parse(_programCargo.ProgramParameter7), int.Parse(_programCargo.ProgramParameter8));
			return;
		}
		Exception ex = new Exception("ProgramParameter7 or ProgramParameter8 is empty. It must be set.");
		Log.TraceThrow(ex);
		throw ex;
	}

	/// <summary>
	/// Exports using ProgramParameter6 as the amount of jobs. When it is unset, the routine returns
	/// without exporting and without an error. Only ExportToDataWareHouseException is counted and
	/// swallowed, and any other exception fails the run.
	/// </summary>
	private void RunExportToDataWareHouse()
	{
		try
		{
			if (!IsParameterUsed(_programCargo.ProgramParameter6))
			{
				return;
			}
			int amountOfJobs = _programCargo.ProgramParameter6;
			ExportToDataWareHouseService exportToDataWareHouseService = new ExportToDataWareHouseService();
			exportToDataWareHouseService.ExportToDataWareHouse(amountOfJobs);
		}
		catch (ExportToDataWareHouseException ex)
		{
			string errorText = "Eksport til datavarehus feilet";
			Log.TraceCatch(errorText, ex);
			LogProgramExecutionError(errorText + " " + ex);
		}
	}

	private static void RunSendAmlViolationWarnings()
	{
		// Processes pending notifications as of the current time, using a new DefaultTaskHandler.
		AMLNotificationService aMLNotificationService = new AMLNotificationService(new DefaultTaskHandler());
		aMLNotificationService.ProcessNotifications(DateTime.Now);
	}

	private static void RunMpsExport()
	{
		MpsService mpsService = new MpsService();
		mpsService.ExportMpsEntries();
	}

	/// <summary>
	/// Days from an absence end date to the next weekday. Friday gives 3 and Saturday 2, both
	/// landing on Monday, and every other day gives 1, so Sunday also lands on Monday.
	/// </summary>
	private static int NextAbsenceIntervalForTess(DateTime date)
	{
		int result = 1;
		switch (date.DayOfWeek)
		{
		case DayOfWeek.Friday:
			result = 3;
			break;
		case DayOfWeek.Saturday:
			result = 2;
			break;
		}
		return result;
	}

	/// <summary>
	/// Writes the end entry: Ok when no errors were counted, otherwise Warning with the count. It
	/// adds the run time as hh:mm:ss, so 1 hour 2 minutes 5 seconds prints 01:02:05. For
	/// Beregningsprogram it also records the calculation completion time on the host.
	/// </summary>
	private void LogProgramExecutionEnd()
	{
		LogStatusEnum statusEnum;
		string lastAction;
		bool hasErrors = false;
		TimeSpan runTime = DateTime.Now - _startTime;
		if (_errorCount == 0)
		{
			lastAction = $"{_programCargo.DisplayName} Completed. Run time {runTime.Hours:00}:{runTime.Minutes:00}:{runTime.Seconds:00}";
			statusEnum = LogStatusEnum.Ok;
		}
		else
		{
			lastAction = $"{_programCargo.DisplayName} Completed with {_errorCount} errors. Run time {runTime.Hours:00}:{runTime.Minutes:00}:{runTime.Seconds:00}";
			statusEnum = LogStatusEnum.Warning;
			hasErrors = true;
		}
		WintidSchedulerLogCargo entryCargo = CreateSchedulerLogCargo(statusEnum, lastAction);
		_wintidSchedulerService.SaveLogEntry(entryCargo);
		_wintidSchedulerService.UpdateLastActionOnService(_programCargo.PcName, lastAction);
		if (_programCargo.ProgramName == "Beregningsprogram")
		{
			_wintidSchedulerService.UpdateCalculationLastCompletedOnService(_programCargo.PcName, DateTime.Now);
		}
		if (hasErrors)
		{
			WintidSchedulerLogger.Log.Warn(lastAction);
		}
		else
		{
			WintidSchedulerLogger.Log.Info(lastAction);
		}
	}

	/// <summary>
	/// Logs the full text but cuts the host's last action to 80 characters: 58 characters plus the
	/// 22-character suffix. The saved entry is capped at 4000 characters the same way, as 3978 plus
	/// the suffix.
	/// </summary>
	private void LogProgramExecutionFailure(string errorMessage)
	{
		string logText = _programCargo.DisplayName + " Failed. Error: " + errorMessage;
		WintidSchedulerLogger.Log.Error(logText);
		string pcLastAction;
		if (logText.Length > 80)
		{
			string textToCut = logText;
			pcLastAction = textToCut.Substring(0, 58) + " [See log for details]";
		}
		else
		{
			pcLastAction = logText;
		}
		if (logText.Length > 4000)
		{
			string textToCut = logText;
			logText = textToCut.Substring(0, 3978) + " [See log for details]";
		}
		_wintidSchedulerService.UpdateLastActionOnService(_programCargo.PcName, pcLastAction);
		WintidSchedulerLogCargo entryCargo = CreateSchedulerLogCargo(LogStatusEnum.Error, logText);
		_wintidSchedulerService.SaveLogEntry(entryCargo);
	}

	/// <summary>
	/// Applies the same truncation as LogProgramExecutionFailure, but saves the entry with Ok
	/// status.
	/// </summary>
	private void LogProgramExecutionMessage(string message)
	{
		string logText = _programCargo.DisplayName + ": " + message;
		WintidSchedulerLogger.Log.Info(logText);
		string pcLastAction;
		if (logText.Length > 80)
		{
			string textToCut = logText;
			pcLastAction = textToCut.Substring(0, 58) + " [See log for details]";
		}
		else
		{
			pcLastAction = logText;
		}
		if (logText.Length > 4000)
		{
			string textToCut = logText;
			logText = textToCut.Substring(0, 3978) + " [See log for details]";
		}
		_wintidSchedulerService.UpdateLastActionOnService(_programCargo.PcName, pcLastAction);
		WintidSchedulerLogCargo entryCargo = CreateSchedulerLogCargo(LogStatusEnum.Ok, logText);
		_wintidSchedulerService.SaveLogEntry(entryCargo);
	}

	/// <summary>
	/// Each call counts one error atomically. A failure to save the entry is traced and ignored, so
	/// reporting an error cannot abort the loop that reported it, and the warning still reaches the
	/// scheduler logger.
	/// </summary>
	private void LogProgramExecutionError(string errorMessage)
	{
		Interlocked.Increment(ref _errorCount);
		if (errorMessage.Length > 4000)
		{
			string textToCut = errorMessage;
			errorMessage = textToCut.Substring(0, 3978) + " [See log for details]";
		}
		WintidSchedulerLogCargo entryCargo = CreateSchedulerLogCargo(LogStatusEnum.Warning, errorMessage);
		try
		{
			_wintidSchedulerService.SaveLogEntry(entryCargo);
		}
		catch (Exception exception)
		{
			Log.TraceCatch("Error while attempting to log the following message (ignoring and continuing): " + errorMessage, exception);
		}
		WintidSchedulerLogger.Log.Warn(errorMessage);
	}

	/// <summary>
	/// Saves an Ok entry and sets the host's last action before any work starts.
	/// </summary>
	private void LogProgramExecutionStart()
	{
		string logText = _programCargo.DisplayName + " Started.";
		WintidSchedulerLogCargo entryCargo = CreateSchedulerLogCargo(LogStatusEnum.Ok, logText);
		_wintidSchedulerService.SaveLogEntry(entryCargo);
		_wintidSchedulerService.UpdateLastActionOnService(_programCargo.PcName, logText);
		WintidSchedulerLogger.Log.Info(logText);
	}

	/// <summary>
	/// The percentage done is (total - left) / total * 100, so a total of 200 with 50 left gives
	/// 75. The ##.## format prints no digits for 0, and a total of 0 divides to NaN.
	/// </summary>
	private void LogProgramExecutionProgressUpdate(long totalNumberOfEmployees, long numberOfEmployeesLeft)
	{
		double arg = (totalNumberOfEmployees - (double)numberOfEmployeesLeft) / totalNumberOfEmployees * 100.0;
		string progressText = $"{_programCargo.DisplayName} executing. {arg:##.##}% complete. " + string.Format("({0} of {1} employees processed)", totalNumberOfEmployees - numberOfEmployeesLeft, totalNumberOfEmployees);
		_wintidSchedulerService.UpdateLastActionOnService(_programCargo.PcName, progressText);
		WintidSchedulerLogger.Log.Debug(progressText);
	}

	/// <summary>
	/// Same calculation as the employee variant, with neutral wording for calendars, employees or
	/// shift plan parts.
	/// </summary>
	private void LogGenericProgramExecutionProgressUpdate(long totalNumberToProcess, long numberLeftToProcess)
	{
		double arg = (totalNumberToProcess - (double)numberLeftToProcess) / totalNumberToProcess * 100.0;
		string progressText = $"{_programCargo.DisplayName} executing. {arg:##.##}% complete. " + string.Format("({0} of {1} processed)", totalNumberToProcess - numberLeftToProcess, totalNumberToProcess);
		_wintidSchedulerService.UpdateLastActionOnService(_programCargo.PcName, progressText);
		WintidSchedulerLogger.Log.Debug(progressText);
	}

	/// <summary>
	/// Stamps each scheduler log entry with the host, the program number and the current time.
	/// </summary>
	private WintidSchedulerLogCargo CreateSchedulerLogCargo(LogStatusEnum status, string message)
	{
		return new WintidSchedulerLogCargo
		{
			ServerName = _programCargo.PcName,
			Status = status,
			ProgramNumber = _programCargo.ProgramNumber,
			TimeOfAction = DateTime.Now,
			LastAction = message
		};
	}

	private void UpdateProgramRunInformation(DateTime? updatedRunDate, int? updatedProgramParameter1)
	{
	}
}
