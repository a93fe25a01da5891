using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Jobb;
using Calmeria.Cargo.Registrering;
using Calmeria.DataAccess;
using Calmeria.Resources;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Grunndata;
using SupportLibrary.Data;
using SupportLibrary.Logging;

namespace Calmeria.Service.Jobb {
	/// <summary>
	/// <para>Service-klassen for logikk rundt jobb-objektene i WinJobb og de tilknyttede objektene og tjenestene, feks.
	/// innstempling på jobb.</para>
	/// </summary>
	public partial class JobbService : AbstractService {
		#region Jobb-funksjoner

		internal List<JobbTerminalCargo> ListJobbTerminal(ITransactionHelper transaction) {
			Log.TraceEntry(transaction);
			// When no transaction is passed in, this method owns a local one: it aborts that
			// transaction on failure and finalizes it in finally. A transaction supplied by the
			// caller is left for the caller to commit or abort.
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
			List<JobbTerminalCargo> returnValue;
			try {
				returnValue = _jobbSqlDb.ListJobbTerminal(t);
			}
			catch (Exception e) {
				Log.TraceCatch(e);
				// Only a locally created transaction is aborted here. A caller-owned transaction
				// stays open, so the caller can decide whether to roll back its wider unit of
				// work.
				if (transaction == null) t.Abort();
				throw;
			}
			finally {
				if (transaction == null) t.FinalizeTransaction();
			}
			Log.TraceExit(returnValue);
			return returnValue;
		}

		/// <summary>
		/// Determines if job change is allowed, or modification of default job selection, for a given position based on position_arbeidstid's default_jobval-field
		/// </summary>
		/// <param name="positionId">The position (tilsetting/rolle) to get settings from</param>
		/// <returns>True if job update is allowed from terminal</returns>
		public bool IsJobChangeAllowedForPosition(long positionId) {
			return IsJobChangeAllowedForPosition(positionId, null);
		}

		/// <summary>
		/// Determines if job change is allowed, or modification of default job selection, for any of the given positions based on position_arbeidstid's default_jobval-field
		/// </summary>
		/// <param name="positionIds">All positions (tilsetting/rolle) to get settings from</param>
		/// <returns>True if job update is allowed from terminal, for all positions included</returns>
		public bool IsJobChangeAllowedForPositionsInList(List<long> positionIds) {
			return IsJobChangeAllowedForPositionsInList(positionIds, null);
		}

		internal bool IsJobChangeAllowedForPosition(long positionId, ITransactionHelper transaction) {
			return IsJobChangeAllowedForPositionsInList(new List<long>() { positionId }, transaction);
		}

		internal bool IsJobChangeAllowedForPositionsInList(List<long> positionIds, ITransactionHelper transaction) {
			Log.TraceEntry(positionIds, transaction);
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
			bool returnValue;
			try {
				// A null or empty list returns false before any query runs, so "no positions"
				// never counts as being allowed to change job.
				if (positionIds == null || positionIds.Count == 0) {
					Log.TraceExit(false);
					return false;
				}
				// The name suggests an empty id list may mean "all positions", and the guard above
				// means this call is never reached with an empty list.
				List<EmployeePositionCargo> positions = _employeeService.ListPositionsByPositionIdsOrAll(positionIds, t, false);

				// Only selection modes 0, 1 and 2 permit a job change; any other value on even one
				// position makes the whole list return false. Distinct only trims repeated modes
				// and does not change the result.
				returnValue = !positions.Select(x => x.DefaultJobSelection).Distinct().Any(x => x != 0 && x != 1 && x != 2);
			}
			catch (Exception e) {
				Log.TraceCatch(e);
				if (transaction == null) t.Abort();
				throw;
			}
			finally {
				if (transaction == null) t.FinalizeTransaction();
			}
			Log.TraceExit(returnValue);
			return returnValue;
		}

		/// <summary>
		/// Determines if the setting for a given job status is turned on
		/// </summary>
		/// <param name="status">The job status</param>
		/// <param name="settingsMap">An optional settings map to lookup toggle statuses from instead of querying the settings one at a time</param>
		/// <returns>True if the setting is turned on</returns>
		public bool IsJobStatusActivated(JobbStatusEnum status, Dictionary<wtSystemNokkelEnum, WtSystemCargo> settingsMap = null) {
			return IsJobStatusActivated(status, null, settingsMap);
		}

		/// <summary>
		/// Determines if the setting for a given job status is turned on
		/// </summary>
		/// <param name="status">The job status</param>
		/// <param name="transaction">An optional database transaction to reuse. When null a local context is created and transaction handling performed inside the method</param>
		/// <param name="settingsMap">An optional settings map to lookup toggle statuses from instead of querying the settings one at a time</param>
		/// <returns>True if the setting is turned on</returns>
		internal bool IsJobStatusActivated(JobbStatusEnum status, ITransactionHelper transaction, Dictionary<wtSystemNokkelEnum, WtSystemCargo> settingsMap = null) {
			Log.TraceEntry(status, transaction, settingsMap);
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
			bool returnValue;
			try {
				switch (status) {
					case JobbStatusEnum.Arbeid:
						returnValue = IsSettingActivatedFromMap(wtSystemNokkelEnum.allow_job_working_status, t, settingsMap);
						break;
					case JobbStatusEnum.Stoppet:
						returnValue = IsSettingActivatedFromMap(wtSystemNokkelEnum.allow_job_stopped_status, t, settingsMap);
						break;
					case JobbStatusEnum.Ferdig:
						returnValue = IsSettingActivatedFromMap(wtSystemNokkelEnum.allow_job_finished_status, t, settingsMap);
						break;
					// Statuses that have no toggle setting, such as planned, finished for good or
					// expired, are always reported as not activated.
					default:
						returnValue = false;
						break;
				}
			}
			catch (Exception e) {
				Log.TraceCatch(e);
				if (transaction == null) t.Abort();
				throw;
			}
			finally {
				if (transaction == null) t.FinalizeTransaction();
			}
			Log.TraceExit(returnValue);
			return returnValue;
		}

		private bool IsSettingActivatedFromMap(wtSystemNokkelEnum key, ITransactionHelper t, Dictionary<wtSystemNokkelEnum, WtSystemCargo> settingsMap) {
			if (settingsMap != null) {
				// When a map is given, it alone decides the result, and a key that is missing from
				// it counts as switched off. The database is never consulted as a fallback.
				return settingsMap.ContainsKey(key) && settingsMap[key].Enabled;
			}
			WtSystemCargo wt = _grunndataService.GetWtSystemValue(key, t);
			// A setting that does not exist in the database counts as switched off.
			return wt?.Enabled ?? false;
		}

		/// <summary>
		/// Removes an employee from being job responsible on all jobs, for the given employee id.
		/// </summary>
		/// <param name="employeeId">The employee id to remove as responsible on jobs</param>
		public void RemoveAllJobResponsibilitiesForEmployeeId(int employeeId) {
			RemoveAllJobResponsibilitiesForEmployeeId(employeeId, null);
		}

		/// <summary>
		/// Removes an employee from being job responsible on all jobs, for the given employee id.
		/// </summary>
		/// <param name="employeeId">The employee id to remove as responsible on jobs</param>
		/// <param name="transaction">An optional database transaction to reuse. When null a local context is created and transaction handling performed inside the method</param>
		internal void RemoveAllJobResponsibilitiesForEmployeeId(int employeeId, ITransactionHelper transaction) {
			Log.TraceEntry(employeeId, transaction);
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
			try {
				// Clears the employee as job responsible on every job in one statement. The
				// employee record itself is not changed.
				_jobbSqlDb.RemoveAllJobResponsibilitiesForEmployeeId(employeeId, t);
				Log.TraceExit();
			}
			catch (Exception e) {
				Log.TraceCatch(e);
				if (transaction == null) t.Abort();
				throw;
			}
			finally {
				if (transaction == null) t.FinalizeTransaction();
			}
		}

		/// <summary>
		/// Returns all job statuses with names, as a dictionary.
		/// </summary>
		/// <returns>A list of job statuses</returns>
		public Dictionary<int, string> GetJobStatusesList() {
			// Keys are the integer values of the status enum. This is a separate status enum from
			// JobbStatusEnum, which the toggle check above uses. Each call builds a new
			// dictionary, so callers may change the one they get back.
			return new Dictionary<int, string> {
				{((int) JobbStatusEnum.Planlagt), WinTid.JobStatusPlanned},
				{((int) JobbStatusEnum.Arbeid), WinTid.JobStatusWork},
				{((int) JobbStatusEnum.Stoppet), WinTid.JobStatusStopped},
				{((int) JobbStatusEnum.Ferdig), WinTid.JobStatusFinished},
				{((int) JobbStatusEnum.TotaltFerdige), WinTid.JobStatusTotalFinished},
				{((int) JobbStatusEnum.Utgaatt), WinTid.JobStatusExpired},
			};
		}

		public bool DaysRegistrationsDoNotContainNewOrAlteredChangeJobs(DagsRegistreringCargo modifiedRegistrations) {
			// Equals is called on RegistrationType, so a registration whose type is null throws
			// instead of being skipped. An empty day with no new or altered registrations returns
			// true.
			return !modifiedRegistrations.ListNye().Any(reg => reg.RegistrationType.Equals("FE")) &&
			       !modifiedRegistrations.ListEndrede().Any(reg => reg.RegistrationType.Equals("FE"));
		}

		/// <summary>
		/// Retrieves the job numbers with one or more changes of job status in the passed in modifications,
		/// where the job status in the registration does not match the actual status on the jobb record in the database.
		/// </summary>
		/// <param name="modifiedRegistrations">The registrations to review</param>
		/// <returns>The job numbers with changed job status registrations</returns>
		public List<long> GetJobNrsWithChangedStatusFromRegistrations(DagsRegistreringCargo modifiedRegistrations) {
			return GetJobNrsWithChangedStatusFromRegistrations(modifiedRegistrations, null);
		}

		/// <summary>
		/// Retrieves the job numbers with one or more changes of job status in the passed in modifications,
		/// where the job status in the registration does not match the actual status on the jobb record in the database.
		/// </summary>
		/// <param name="modifiedRegistrations">The registrations to review</param>
		/// <param name="transaction">An optional database transaction to reuse. When null a local context is created and transaction handling performed inside the method</param>
		/// <returns>The job numbers with changed job status registrations</returns>
		internal List<long> GetJobNrsWithChangedStatusFromRegistrations(DagsRegistreringCargo modifiedRegistrations, ITransactionHelper transaction) {
			Log.TraceEntry(modifiedRegistrations, transaction);
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
			List<long> returnValue = new List<long>();
			try {
				// This check returns early when there are no new or altered "FE" registrations, so
				// the job lookup below runs only when such registrations exist.
				if (DaysRegistrationsDoNotContainNewOrAlteredChangeJobs(modifiedRegistrations)) {
					Log.TraceExit(returnValue);
					return returnValue;
				}
				// Only registrations of type "FE" are cast to IJobbRegistrering, so the cast
				// relies on every "FE" registration implementing that interface.
				IEnumerable<IJobbRegistrering> changedJobRegistrations =
					modifiedRegistrations.ListEndrede().Where(reg => reg.RegistrationType.Equals("FE")).Select(reg => (IJobbRegistrering) reg);
				IEnumerable<IJobbRegistrering> newJobRegistrations =
					modifiedRegistrations.ListNye().Where(reg => reg.RegistrationType.Equals("FE")).Select(reg => (IJobbRegistrering) reg);
				List<IJobbRegistrering> changeJobRegistrations = changedJobRegistrations.Concat(newJobRegistrations).ToList();
				// Job numbers are made distinct before the lookup so that each job is fetched only
				// once, even when it has several "FE" registrations.
				List<long> jobNumbers = changeJobRegistrations.Select(reg => reg.JobbNr).Distinct().ToList();

				List<JobbCargo> jobs = ListJobsByJobNrs(jobNumbers, t);

				List<IJobbRegistrering> registrationsWithDifferentStatus =
					changeJobRegistrations.Where(
						reg => reg.JobStatus.HasValue && reg.JobStatus != jobs.First(job => job.Nr == reg.JobbNr).Status).ToList();

				if (registrationsWithDifferentStatus.Any()) {
					// A job number is added once for each differing registration, so two status
					// changes on the same job return that number twice.
					returnValue = registrationsWithDifferentStatus.Select(reg => reg.JobbNr).ToList();
				}
			}
			catch (Exception e) {
				Log.TraceCatch("Failure getting job nrs with changed statuses from registrations", e);
				if (transaction == null) t.Abort();
				throw;
			}
			finally {
				if (transaction == null) t.FinalizeTransaction();
			}
			Log.TraceExit(returnValue);
			return returnValue;
		}

		#endregion

		#region Stempar-funksjoner

		/// <summary>
		/// Deletes from stemp_par where position matches and date is among the given.
		/// </summary>
		/// <param name="positionId">The position for all stemp_par to remove</param>
		/// <param name="dates">The dates for which to remove stemp_par</param>
		public void DeleteStempParForPositionOnSpecificDates(long positionId, List<DateTime> dates) {
			DeleteStempParForPositionOnSpecificDates(positionId, dates, null);
		}

		/// <summary>
		/// Deletes from stemp_par where position matches and date is among the given.
		/// </summary>
		/// <param name="positionId">The position for all stemp_par to remove</param>
		/// <param name="dates">The dates for which to remove stemp_par</param>
		/// <param name="transaction">An optional database transaction to reuse. When null a local context is created and transaction handling performed inside the method</param>
		internal void DeleteStempParForPositionOnSpecificDates(long positionId, List<DateTime> dates, ITransactionHelper transaction) {
			Log.TraceEntry(positionId, dates, transaction);
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
			try {
				_jobbSqlDb.DeleteStempParForPositionOnSpecificDates(positionId, dates, t);
			}
			catch (Exception e) {
				Log.TraceCatch(e);
				if (transaction == null) t.Abort();
				throw;
			}
			finally {
				if (transaction == null) t.FinalizeTransaction();
			}
			Log.TraceExit();
		}

		/// <summary>
		/// Deletes from stemp_par_resultat where position matches and date is among the given.
		/// </summary>
		/// <param name="positionId">The position for all stemp_par_resultat to remove</param>
		/// <param name="dates">The dates for which to remove stemp_par_resultat</param>
		public void DeleteStempParResultaterForPositionOnSpecificDates(long positionId, List<DateTime> dates) {
			DeleteStempParResultaterForPositionOnSpecificDates(positionId, dates, null);
		}

		/// <summary>
		/// Deletes from stemp_par_resultat where position matches and date is among the given.
		/// </summary>
		/// <param name="positionId">The position for all stemp_par_resultat to remove</param>
		/// <param name="dates">The dates for which to remove stemp_par_resultat</param>
		/// <param name="transaction">An optional database transaction to reuse. When null a local context is created and transaction handling performed inside the method</param>
		internal void DeleteStempParResultaterForPositionOnSpecificDates(long positionId, List<DateTime> dates, ITransactionHelper transaction) {
			Log.TraceEntry(positionId, dates, transaction);
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
			try {
				_jobbSqlDb.DeleteStempParResultaterForPositionOnSpecificDates(positionId, dates, t);
			}
			catch (Exception e) {
				Log.TraceCatch(e);
				if (transaction == null) t.Abort();
				throw;
			}
			finally {
				if (transaction == null) t.FinalizeTransaction();
			}
			Log.TraceExit();
		}

		/// <summary>
		/// Adds all given stemp_par.
		/// </summary>
		/// <param name="stempParList">The stemp_par records to add</param>
		public void AddStempPar(IEnumerable<StempParCargo> stempParList) {
			AddStempPar(stempParList, null);
		}

		/// <summary>
		/// Adds all given stemp_par.
		/// </summary>
		/// <param name="stempParList">The stemp_par records to add</param>
		/// <param name="transaction">An optional database transaction to reuse. When null a local context is created and transaction handling performed inside the method</param>
		internal void AddStempPar(IEnumerable<StempParCargo> stempParList, ITransactionHelper transaction) {
			Log.TraceEntry(stempParList, transaction);
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
			try {
				// Records are inserted one at a time within one transaction. When the transaction
				// is local, a failure on any record aborts the records already inserted in this
				// call.
				foreach (StempParCargo stempPar in stempParList) {
					_jobbSqlDb.AddStempPar(stempPar, t);
				}
			}
			catch (Exception e) {
				Log.TraceCatch(e);
				if (transaction == null) t.Abort();
				throw;
			}
			finally {
				if (transaction == null) t.FinalizeTransaction();
			}
			Log.TraceExit();
		}

		/// <summary>
		/// Adds all given stemp_par_resultat
		/// </summary>
		/// <param name="stempParResultatList">The stemp_par-resultat records to add</param>
		public void AddStempParResultat(IEnumerable<StempParResultatCargo> stempParResultatList) {
			AddStempParResultat(stempParResultatList, null);
		}

		/// <summary>
		/// Adds all given stemp_par_resultat
		/// </summary>
		/// <param name="stempParResultatList">The stemp_par-resultat records to add</param>
		/// <param name="transaction">An optional database transaction to reuse. When null a local context is created and transaction handling performed inside the method</param>
		internal void AddStempParResultat(IEnumerable<StempParResultatCargo> stempParResultatList, ITransactionHelper transaction) {
			Log.TraceEntry(transaction);
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
			try {
				// When the transaction is local, a failure on any record aborts every result
				// already inserted in this call.
				foreach (StempParResultatCargo stempParResult in stempParResultatList) {
					_jobbSqlDb.AddStempParResultat(stempParResult, t);
				}
			}
			catch (Exception e) {
				Log.TraceCatch(e);
				if (transaction == null) t.Abort();
				throw;
			}
			finally {
				if (transaction == null) t.FinalizeTransaction();
			}
			Log.TraceExit();
		}

		/// <summary>
		/// Finds all stemp_par on the given date for the given position.
		/// </summary>
		/// <param name="positionId">The position to find stemp_par for</param>
		/// <param name="date">The date to find stemp_par for</param>
		public List<StempParCargo> ListStempParForPosition(long positionId, DateTime date) {
			// The same date is passed as both bounds, so the query returns exactly that one day.
			return ListStempParForPosition(positionId, date, date, null);
		}

		/// <summary>
		/// Finds all stemp_par with dates between the given from-date and to-date for the given position.
		/// </summary>
		/// <param name="positionId">The position to find stemp_par for</param>
		/// <param name="fromDate">The date to start the range of which to find stemp_par for</param>
		/// <param name="toDate">The date to end the range of which to find stemp_par for</param>
		public List<StempParCargo> ListStempParForPosition(long positionId, DateTime fromDate, DateTime toDate) {
			return ListStempParForPosition(positionId, fromDate, toDate, null);
		}

		/// <summary>
		/// Finds all stemp_par with dates between the given from-date and to-date for the given position.
		/// </summary>
		/// <param name="positionId">The position to find stemp_par for</param>
		/// <param name="fromDate">The date to start the range of which to find stemp_par for</param>
		/// <param name="toDate">The date to end the range of which to find stemp_par for</param>
		/// <param name="transaction">An optional database transaction to reuse. When null a local context is created and transaction handling performed inside the method</param>
		internal List<StempParCargo> ListStempParForPosition(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction) {
			Log.TraceEntry(positionId, fromDate, toDate, transaction);
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
			List<StempParCargo> returnValue;
			try {
				// Only the date part of each bound is passed on, so both ends cover whole days.
				// For example, 10:30 on the 5th through 08:00 on the 7th queries the 5th through
				// the 7th inclusive.
				returnValue = _jobbSqlDb.ListStempParForPosition(positionId, fromDate.Date, toDate.Date, t);
			}
			catch (Exception e) {
				Log.TraceCatch(e);
				if (transaction == null) t.Abort();
				throw;
			}
			finally {
				if (transaction == null) t.FinalizeTransaction();
			}
			Log.TraceExit(returnValue);
			return returnValue;
		}

		/// <summary>
		/// Finds all stemp_par_resultat on the given date for the given position.
		/// </summary>
		/// <param name="positionId">The position to find stemp_par_resultat for</param>
		/// <param name="date">The date to find stemp_par_resultat for</param>
		public List<StempParResultatCargo> ListStempParResultaterForPosition(long positionId, DateTime date) {
			return ListStempParResultaterForPosition(positionId, date, date, null);
		}

		/// <summary>
		/// Finds all stemp_par_resultat with dates between the given from-date and to-date for the given position.
		/// </summary>
		/// <param name="positionId">The position to find stemp_par_resultat for</param>
		/// <param name="fromDate">The date to start the range of which to find stemp_par_resultat for</param>
		/// <param name="toDate">The date to end the range of which to find stemp_par_resultat for</param>
		public List<StempParResultatCargo> ListStempParResultaterForPosition(long positionId, DateTime fromDate, DateTime toDate) {
			return ListStempParResultaterForPosition(positionId, fromDate, toDate, null);
		}

		/// <summary>
		/// Finds all stemp_par_resultat with dates between the given from-date and to-date for the given position.
		/// </summary>
		/// <param name="positionId">The position to find stemp_par_resultat for</param>
		/// <param name="fromDate">The date to start the range of which to find stemp_par_resultat for</param>
		/// <param name="toDate">The date to end the range of which to find stemp_par_resultat for</param>
		/// <param name="transaction">An optional database transaction to reuse. When null a local context is created and transaction handling performed inside the method</param>
		internal List<StempParResultatCargo> ListStempParResultaterForPosition(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction) {
			Log.TraceEntry(positionId, fromDate, toDate, transaction);
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
			List<StempParResultatCargo> returnValue;
			try {
				returnValue = _jobbSqlDb.ListStempParResultaterForPosition(positionId, fromDate.Date, toDate.Date, t);
			}
			catch (Exception e) {
				Log.TraceCatch(e);
				if (transaction == null) t.Abort();
				throw;
			}
			finally {
				if (transaction == null) t.FinalizeTransaction();
			}
			Log.TraceExit(returnValue);
			return returnValue;
		}

		#endregion

		#region Project creation during terminal use

		/// <summary>
		/// Retrieves the job nr for the given job id and project setup while also making sure the job and the
		/// needed "parent chain" of pfield levels exist.
		/// </summary>
		/// <param name="jobId">The job for which to get job number</param>
		/// <param name="pfieldId">The pfield id for the new job or to overwrite the value on the given job</param>
		/// <param name="pfieldLevel">The pfield level that is control- and job-level on the project setup</param>
		public long GetJobNrOrCreateJobByJobIdAndPfieldId(long jobId, string pfieldId, PfeltTypeEnum pfieldLevel) {
			return GetJobNrOrCreateJobByJobIdAndPfieldId(jobId, pfieldId, pfieldLevel, null);
		}

		/// <summary>
		/// Retrieves the job nr for the given job id and project setup while also making sure the job and the
		/// needed "parent chain" of pfield levels exist.
		/// </summary>
		/// <param name="jobId">The job for which to get job number</param>
		/// <param name="pfieldId">The pfield id for the new job or to overwrite the value on the given job</param>
		/// <param name="pfieldLevel">The pfield level that is control- and job-level on the project setup</param>
		/// <param name="transaction">An optional database transaction to reuse. When null a local context is created and transaction handling performed inside the method</param>
		internal long GetJobNrOrCreateJobByJobIdAndPfieldId(long jobId, string pfieldId, PfeltTypeEnum pfieldLevel, ITransactionHelper transaction) {
			Log.TraceEntry(jobId, pfieldId, pfieldLevel, transaction);
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
			try {
				// The job is read before its pfields are used, so an unknown jobId fails here, and
				// that failure aborts the local transaction.
				JobbCargo job = HentJobb(jobId, t);
				// Copies the job's current pfield chain so that only the chosen level is replaced
				// below, while the parent and child levels of the existing job are kept.
				PfeltFromCargo pfeltFromCargo = new PfeltFromCargo {
					Pfelt1 = job.Pfelt1Nr,
					Pfelt2 = job.Pfelt2Nr,
					Pfelt3 = job.Pfelt3Nr,
					Pfelt4 = job.Pfelt4Nr,
					Pfelt5 = job.Pfelt5Nr,
				};
				// A level that matches no case leaves the chain unchanged, so the job is resolved
				// from its existing pfields alone.
				switch (pfieldLevel) {
					case PfeltTypeEnum.pfelt1:
						pfeltFromCargo.Pfelt1 = pfieldId;
						break;
					case PfeltTypeEnum.pfelt2:
						pfeltFromCargo.Pfelt2 = pfieldId;
						break;
					case PfeltTypeEnum.pfelt3:
						pfeltFromCargo.Pfelt3 = pfieldId;
						break;
					case PfeltTypeEnum.pfelt4:
						pfeltFromCargo.Pfelt4 = pfieldId;
						break;
					case PfeltTypeEnum.pfelt5:
						pfeltFromCargo.Pfelt5 = pfieldId;
						break;
				}
				// The true flag is passed to the lookup, which the summary says finds or creates
				// the job and the pfield parent chain; the job number returned replaces jobId.
				// When this runs in a local transaction, every row it creates is rolled back if
				// anything fails.
				jobId = GetJobNrOrCreateJobByPFields(pfeltFromCargo, true, t);

				Log.TraceExit(jobId);
				return jobId;
			}
			catch (Exception e) {
				Log.TraceCatch(e);
				if (transaction == null) t.Abort();
				throw;
			}
			finally {
				if (transaction == null) t.FinalizeTransaction();
			}
		}

		public JobAdditionSettings GetJobAdditionSettingsForManagingUser() {
			return GetJobAdditionSettingsForManagingUser(null);
		}

		internal JobAdditionSettings GetJobAdditionSettingsForManagingUser(ITransactionHelper transaction) {
			Log.TraceEntry(transaction);
			ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
			try {
				// Managing users get the base addition settings, with no project setup and no
				// position restrictions applied.
				var returnValue = GetBaseJobAdditionSettings(t);
				Log.TraceExit(returnValue);
				return returnValue;
			}
			catch (Exception e) {
				Log.TraceCatch("Failure fetching job addition settings for superuser", e);
				if (transaction == null) t.Abort();
				throw;
			}
			finally {
				if (transaction == null) t.FinalizeTransaction();
			}
		}

		/// <summary>
		/// Retrieves job selection settings for a given project setup
		/// </summary>
		/// <param name="projectSetupId">The project setup number for which to get job selection settings</param>
		[Log]
		public JobSelectionSettings GetJobSelectionSettingsByProjectSetup(int projectSetupId) {
			JobSelectionSettings returnValue = new JobSelectionSettings();
			// Passing null lets the wrapper own a transaction of its own for the project setup
			// read and the pfield level lookups.
			DataHelper.TransactionWrapper(null, t => {
				ProsjektOppsettCargo projectSetup = GetProjectSetupById(projectSetupId, t);

				returnValue.JobAdditionSettings = GetJobAdditionSettingsForProjectSetup(projectSetup, t);
				// Selection modes 1 and 5 both map to job selection. Only mode 2 loads the pfield
				// level names and the mandatory count, so those settings stay at their defaults
				// for all other modes.
				switch (projectSetup.SeleksjonsModus) {
					case 0:
						returnValue.SelectionType = PositionJobChoiceMethodEnum.None;
						break;
					case 1:
					case 5:
						returnValue.SelectionType = PositionJobChoiceMethodEnum.JobSearch;
						break;
					case 2:
						returnValue.PfieldSelectionSettings.LevelsWithNames = GetPfieldLevelsWithNames(t);
						returnValue.PfieldSelectionSettings.MandatoryPFieldCount = projectSetup.MandatoryPFieldCount;
						returnValue.SelectionType = PositionJobChoiceMethodEnum.PfieldSearch;
						break;
					default:
						// An unmapped selection mode throws from inside the wrapper, so no
						// settings are returned for a project setup in that mode.
						throw new NotImplementedException("Unknown project selection mode");
				}
			});
			return returnValue;
		}

		internal JobSelectionSettings GetJobSelectionSettingsByProjectSetup(int projectSetupId, ITransactionHelper transaction) {
			JobSelectionSettings returnValue = new JobSelectionSettings();
			// This does the same mapping as the public overload, but inside the caller's
			// transaction when one is given. A change to the mode mapping has to be made in both
			// methods.
			DataHelper.TransactionWrapper(transaction, t => {
				ProsjektOppsettCargo projectSetup = GetProjectSetupById(projectSetupId, t);

				returnValue.JobAdditionSettings = GetJobAdditionSettingsForProjectSetup(projectSetup, t);
				switch (projectSetup.SeleksjonsModus) {
					case 0:
						returnValue.SelectionType = PositionJobChoiceMethodEnum.None;
						break;
					case 1:
					case 5:
						returnValue.SelectionType = PositionJobChoiceMethodEnum.JobSearch;
						break;
					case 2:
						returnValue.PfieldSelectionSettings.LevelsWithNames = GetPfieldLevelsWithNames(t);
						returnValue.PfieldSelectionSettings.MandatoryPFieldCount = projectSetup.MandatoryPFieldCount;
						returnValue.SelectionType = PositionJobChoiceMethodEnum.PfieldSearch;
						break;
					default:
						throw new NotImplementedException("Unknown project selection mode");
				}
			});
			return returnValue;
		}

		/// <summary>
		/// Retrieves job selection settings for a given position
		/// </summary>
		/// <param name="positionId">An employee position</param>
		public JobSelectionSettings GetJobSelectionSettingsForPosition(long positionId) {
			// A single position is wrapped in a list so that it follows the same priority rules as
			// the multi-position lookup.
			return GetJobSelectionSettingsForPositionsInList(new List<long> { positionId }, null);
		}

		/// <summary>
		/// For a list of positions, retrieves in descending prio, the first encountered terminal job selection settings for any of the profiled project setups
		/// </summary>
		/// <param name="positionIds">Employee position IDs</param>
		public JobSelectionSettings GetJobSelectionSettingsForPositionsInList(IEnumerable<long> positionIds) {
			return GetJobSelectionSettingsForPositionsInList(positionIds, null);
		}

		#endregion
	}
}
