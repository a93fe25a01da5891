using Newtonsoft.Json;
using SupportLibrary;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Notification;
using Calmeria.Service.Sikkerhet;
using Calmeria.Service.Staffing.WorkSchedule;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.ServiceModel;
using System.Transactions;

namespace Calmeria.Service.Staffing.WorkSchedule {
	using MethodBoundaryAspect.Fody.Attributes;
	using System.Linq.Expressions;

	// WorkScheduleOverviewService
	[SupportLibrary.Logging.LogAttribute]
	public partial class WorkScheduleOverviewService : WorkScheduleOverviewListService
	{

		// Services
		#region Services
		private readonly SikkerhetService _securityService = new SikkerhetService();
		private readonly AnsattTilordningService _employeeAccessService = new AnsattTilordningService();
		private readonly OppsettService _setupService = new OppsettService();
		private readonly GrunndataService _baseDataService = new GrunndataService();
		private readonly AuditLogService _auditLogService = new AuditLogService();
		private readonly EmployeeService _employeeService = new EmployeeService();
		protected readonly ShiftNotificationService _shiftNotificationService;

		#endregion

		/// <summary>
		/// The push manager may be null; it is passed as-is to the shift notification service.
		/// </summary>
		public WorkScheduleOverviewService(Action<WorkScheduleOverviewRowsChangeResult> changeListenerInput, PushNotificationManager pushNotificationManager = null)
			: base(changeListenerInput)
		{
			_shiftNotificationService = new ShiftNotificationService(pushNotificationManager);
		}
		#region PublicMethods

		public long? GetJobOnShiftForPositionOnDate(long positionId, DateTime date)
		{
			// The job on shift is read from the position row by its id.
			string sql = @"SELECT refVakt_jobb FROM ArbeidsplanStilling WHERE id = @stillingId";
			ISqlParameter parameter = CreateSqlParameter();

			parameter.Add("stillingId", positionId, SqlDbTypeExt.BigInt);
			parameter.Add("dato", date, SqlDbTypeExt.Date);
			return ExecuteScalarValue<long?>(Transaction, sql, parameter.CreateDataParameters());
		}

		internal long? GetJobOnShiftForPositionOnDate(long positionId, DateTime date, ITransactionHelper transaction)
		{
			string sql = @"SELECT refVakt_jobb FROM ArbeidsplanStilling WHERE id = @stillingId";
			ISqlParameter parameter = CreateSqlParameter();

			parameter.Add("stillingId", positionId, SqlDbTypeExt.BigInt);
			parameter.Add("dato", date, SqlDbTypeExt.Date);
			return ExecuteScalarValue<long?>(transaction, sql, parameter.CreateDataParameters());
		}

		/// <summary>
		/// Marks a vacant shift as not to be replaced. The "IG" schedule status is created on first
		/// use. A shift without a fixed absence type, or a missing shift, throws.
		/// </summary>
		public void SetShiftNotToBeReplacedStatus(long shiftId)
		{
			string statusShortName = "IG";
			OvertimeBehaviour statusOvertimeBehaviour = OvertimeBehaviour.UseAddDayBalance;
			AbsenceDeductType absenceDeductType = AbsenceDeductType.NEVER;

			EmployeeScheduleStatus workScheduleStatus = GetEmployeeScheduleStatus(statusShortName, statusOvertimeBehaviour, absenceDeductType);

			if (workScheduleStatus == null)
			{
				workScheduleStatus = AddEmployeeScheduleStatus(statusShortName, statusOvertimeBehaviour, absenceDeductType);
			}

			ShiftHead shift = new ShiftHead();
			shift = GetShift(shiftId);

			if (shift != null)
			{
				if (shift.FixedAbsenceType != null)
				{
					// The status cell stores the TextInGrid enum value as its integer text.
					int value = (int)StatusItemValue.TextInGrid;
					SetStatusCellValue(workScheduleStatus.Id, value.ToString(), shift.Id);
					// The listener is updated before swap requesters are told that the request is
					// declined.
					CallChangeListenerForShiftStatus(shiftId, OverviewShiftStatus.VacantNotToBeReplaced, Transaction);
					_notificationEventService.SendNegativeRequestToSwapShiftNotification(shift, GetSubstituteRequests(shiftId));
				}
				else
				{
					throw new Exception(ServiceMessages.ShiftMustBeVacantForText);
				}
			}
			else
				throw new Exception(ServiceMessages.NoShiftFoundWithGivenShiftId.InjectSingleValue("ShiftId", shiftId));
		}

		internal void SetShiftNotToBeReplacedStatus(long shiftId, ITransactionHelper transaction)
		{
			string statusShortName = "IG";
			OvertimeBehaviour statusOvertimeBehaviour = OvertimeBehaviour.UseAddDayBalance;
			AbsenceDeductType absenceDeductType = AbsenceDeductType.NEVER;

			EmployeeScheduleStatus workScheduleStatus = GetEmployeeScheduleStatus(statusShortName, statusOvertimeBehaviour, absenceDeductType, transaction);

			if (workScheduleStatus == null)
			{
				workScheduleStatus = AddEmployeeScheduleStatus(statusShortName, statusOvertimeBehaviour, absenceDeductType, transaction);
			}
			ShiftHead shift = new ShiftHead();
			shift = GetShift(shiftId, transaction);
			if (shift != null)
			{
				if (shift.FixedAbsenceType != null)
				{
					int value = (int)StatusItemValue.TextInGrid;
					SetStatusCellValue(workScheduleStatus.Id, value.ToString(), shift.Id, transaction);
					CallChangeListenerForShiftStatus(shiftId, OverviewShiftStatus.VacantNotToBeReplaced, transaction);
					_notificationEventService.SendNegativeRequestToSwapShiftNotification(shift, GetSubstituteRequests(shiftId, transaction), transaction);
				}
				else
				{
					throw new Exception(ServiceMessages.ShiftMustBeVacantForText);
				}
			}
			else
				throw new Exception(ServiceMessages.NoShiftFoundWithGivenShiftId.InjectSingleValue("ShiftId", shiftId));
		}

		/// <summary>
		/// Returns a vacant shift to ready-for-posting by clearing its status cell, then notifies
		/// swap requesters positively.
		/// </summary>
		public void RemoveShiftStatus(long shiftId)
		{
			ShiftHead shift = new ShiftHead();
			shift = GetShift(shiftId);
			if (shift != null)
			{
				if (shift.FixedAbsenceType != null)
				{
					string query = "UPDATE TegnEllerTallForFlereRader SET verdi = null WHERE id = @id";
					ISqlParameter parameter = CreateSqlParameter();

					parameter.Add("id", shiftId, SqlDbTypeExt.BigInt);

					ExecuteNonQuery(Transaction, query, parameter.CreateDataParameters());
					CallChangeListenerForShiftStatus(shiftId, OverviewShiftStatus.VacantReadyForPosting, Transaction);
					_notificationEventService.SendPositiveRequestToSwapShiftNotification(shift, GetSubstituteRequests(shiftId));
				}
				else
				{
					throw new Exception(ServiceMessages.ShiftMustBeVacantForExtraInformation);
				}
			}
			else
				throw new Exception(ServiceMessages.NoShiftFoundWithGivenShiftId.InjectSingleValue("ShiftId", shiftId));
		}

		internal void RemoveShiftStatus(long shiftId, ITransactionHelper transaction)
		{
			ShiftHead shift = new ShiftHead();
			shift = GetShift(shiftId);
			if (shift != null)
			{
				if (shift.FixedAbsenceType != null)
				{
					string query = "UPDATE TegnEllerTallForFlereRader SET verdi = null WHERE id = @id";
					ISqlParameter parameter = CreateSqlParameter();

					parameter.Add("id", shiftId, SqlDbTypeExt.BigInt);

					ExecuteNonQuery(transaction, query, parameter.CreateDataParameters());
					CallChangeListenerForShiftStatus(shiftId, OverviewShiftStatus.VacantReadyForPosting, transaction);
					_notificationEventService.SendPositiveRequestToSwapShiftNotification(shift, GetSubstituteRequests(shiftId), transaction);
				}
				else
				{
					throw new Exception(ServiceMessages.ShiftMustBeVacantForExtraInformation);
				}
			}
			else
				throw new Exception(ServiceMessages.NoShiftFoundWithGivenShiftId.InjectSingleValue("ShiftId", shiftId));
		}

		/// <summary>
		/// Reads the stored row for one shift and passes it to the listener as a single-row update.
		/// </summary>
		private void CallChangeListenerForShiftStatus(long shiftId, OverviewShiftStatus newStatus, ITransactionHelper t)
		{
			WorkScheduleRow updatedRow = GetUpdatedRowForShiftChange(shiftId, t);
			WorkScheduleOverviewRowsChangeResult changeResult = new WorkScheduleOverviewRowsChangeResult();
			changeResult.ChangeType = WorkScheduleOverviewRowsChangeType.Update;
			changeResult.ChangedRows.Add(updatedRow);
			CallChangeListener(newStatus, changeResult, WorkScheduleOverviewRowsChangeSource.OperationChange);
		}

		#region WorkScheduleOverviews

		public WorkScheduleOverviewRowsChangeResult SaveWorkScheduleOverviews(List<WorkScheduleRow> rows, WorkScheduleFilters filters)
		{
			WorkScheduleOverviewRowsChangeResult changeResult = null;

			OpenConnectionFactory(null, ServiceMessages.SMSNotificationErrorMessageTransactional);

			// If the inner save throws, the scope is disposed without Complete and the transaction
			// rolls back.
			using (TransactionScope ts = CreateTransaction())
			{
				changeResult = SaveWorkScheduleOverviews(rows, filters, Transaction);

				ts.Complete();
			}

			CloseConnection();

			return changeResult;
		}

		internal WorkScheduleOverviewRowsChangeResult SaveWorkScheduleOverviews(List<WorkScheduleRow> rowsToSave, WorkScheduleFilters filters, ITransactionHelper transaction)
		{
			WorkScheduleOverviewRowsChangeResult changeResult = SaveWorkScheduleOverviewsWithOutCallingChangeListener(rowsToSave, filters, transaction);

			// The listener is called only after everything is saved, so it never receives partly
			// stored rows.
			ChangeRows(changeResult);

			return changeResult;
		}


		public WorkScheduleOverviewRowsChangeResult SaveWorkScheduleOverviewsWithOutCallingChangeListener(List<WorkScheduleRow> rows, WorkScheduleFilters filters)
		{
			WorkScheduleOverviewRowsChangeResult changeResult = null;

			OpenConnectionFactory(null, ServiceMessages.SMSNotificationErrorMessageTransactional);

			using (TransactionScope ts = CreateTransaction())
			{
				changeResult = SaveWorkScheduleOverviewsWithOutCallingChangeListener(rows, filters, Transaction);

				ts.Complete();
			}

			CloseConnection();


			return changeResult;
		}

		/// <summary>
		/// Clears the flatten status of unassigned rows that match an already flattened row. It
		/// also clears it for rows whose overtime behaviour is Swedish or Norwegian and whose times
		/// fall within the configured ranges.
		/// </summary>
		private void UpdateFlattenedRows(List<WorkScheduleRow> unassignedRowsToSave,ITransactionHelper t)
		{
			IWorkScheduleOverviewService workScheduleOverviewService = (IWorkScheduleOverviewService)t.GetTransactionObject(typeof(IWorkScheduleOverviewService));
			// Check if any of the flatten status rows to be unflatten
			List<WorkScheduleRow> flattenRows = GetFlattenedRows(t);
			foreach (WorkScheduleRow unassignedRowToSave in unassignedRowsToSave)
			{
				if (flattenRows != null && flattenRows.Count > 0)
				{
					// The match key joins start, end, job, job on shift, workplace and the three
					// company departments with "-". For example, "07:00-15:00-J1-IG1-WP-D1-D2-D3".
					// A null part becomes an empty segment, so null and empty compare as equal.
					// Comparison ignores case under the current culture.
					string key = unassignedRowToSave.StartTime + "-" + unassignedRowToSave.EndTime + "-" + unassignedRowToSave.Job + "-" + unassignedRowToSave.JobOnShift + "-"
						 + unassignedRowToSave.Workplace + "-" + unassignedRowToSave.CompanyDepartment1 + "-" + unassignedRowToSave.CompanyDepartment2 + "-" + unassignedRowToSave.CompanyDepartment3;

					foreach (WorkScheduleRow flattenRow in flattenRows)
					{
						string flattenKey = flattenRow.StartTime + "-" + flattenRow.EndTime + "-" + flattenRow.Job + "-" + flattenRow.JobOnShift + "-"
						 + flattenRow.Workplace + "-" + flattenRow.CompanyDepartment1 + "-" + flattenRow.CompanyDepartment2 + "-" + flattenRow.CompanyDepartment3;

						if (string.Equals(key, flattenKey, StringComparison.CurrentCultureIgnoreCase))
						{
							// Every flattened row with the same key triggers an unflatten save.
							// Duplicates in the flattened list write the same "0" value more than
							// once.
							SaveEmployeeFlattenStatus(unassignedRowToSave.RowKey, "0", ForceFlattenStatus.unflatten, t);
						}
					}
				}

				//Check if a flattened shift is changed to a non flatten shift and remove the flatten status
				var rowStartDate = unassignedRowToSave.StartTime.Replace(":", "");
				var rowEndDate = unassignedRowToSave.EndTime.Replace(":", "");
				// A shift that ends at midnight has end "00:00", which becomes "0000" once the
				// colons are removed. It is rewritten to "2400" so the end sorts after the start.
				// For example, 22:00–00:00 is compared as "2200" to "2400", not "2200" to "0000".
				if (rowEndDate.Equals("0000"))
					rowEndDate = "2400";
				
				//For swedish shifts with OvertidsPåfyllningbasertpåTid
				if (unassignedRowToSave.OvertimeBehaviourName.Contains("SE"))
				{
						// The Swedish time ranges are matched against the first enabled company
						// department, checked in order 1, 2, 3. If none is enabled, null is
						// passed.
						var companyDepartment =
							unassignedRowToSave.CompanyDepartment1IsEnable ? unassignedRowToSave.CompanyDepartment1 :
							unassignedRowToSave.CompanyDepartment2IsEnable ? unassignedRowToSave.CompanyDepartment2 :
							unassignedRowToSave.CompanyDepartment3IsEnable ? unassignedRowToSave.CompanyDepartment3 : null;

						var commonFunctions = new CommonFunctions();
						var result = commonFunctions.IsTimeWithinList(
							GetSwedishShiftsTimeRanges(), companyDepartment, rowStartDate, rowEndDate);

						if (result == true)
						{
							SaveEmployeeFlattenStatus(unassignedRowToSave.RowKey, "0", ForceFlattenStatus.unflatten, t);
						}
				}

				//For Norwegian shift with OvertidsPåfyllningbasertpåTid
				if (unassignedRowToSave.OvertimeBehaviourName.Contains("NO"))
				{
					var commonFunctions = new CommonFunctions();
					// Norwegian ranges are keyed on the workplace, not on a company department.
					var result = commonFunctions.IsTimeWithinList(
						GetNorwegianShiftsTimeRanges(), unassignedRowToSave.Workplace, rowStartDate, rowEndDate);

					if (result == true)
					{
						SaveEmployeeFlattenStatus(unassignedRowToSave.RowKey, "0", ForceFlattenStatus.unflatten, t);
					}
				}
			}
		}

		/// <summary>
		/// Saves unassigned and employee rows, view data and audit log inside the caller's
		/// transaction, without notifying the change listener. Callers that need the listener
		/// should use the overload that calls ChangeRows.
		/// </summary>
		internal WorkScheduleOverviewRowsChangeResult SaveWorkScheduleOverviewsWithOutCallingChangeListener(List<WorkScheduleRow> rowsToSave, WorkScheduleFilters filters, ITransactionHelper transaction, bool skipSchedulingAuditLog = false)
		{
			WorkScheduleOverviewRowsChangeResult changeResult = null;
			IWorkScheduleOverviewService workScheduleOverviewService = (IWorkScheduleOverviewService)transaction.GetTransactionObject(typeof(IWorkScheduleOverviewService));
			// Validate rows based on permissions

			ValidateRowPermissions(rowsToSave, filters, transaction);

			// Split rows to unassigned rows and employee rows
			List<WorkScheduleRow> unassignedRowsToSave = rowsToSave.Where(y => y.EmployeeNumber <= 0).ToList();
			List<WorkScheduleRow> employeeRowsToSave = rowsToSave.Where(x => x.EmployeeNumber > 0).ToList();

			// Save Unassigned rows
			OverviewDeviationSchemeInfo unassignedRowsScheme = null;
			if (unassignedRowsToSave.Count > 0)
			{
				// Flatten status is checked against the stored flattened rows before the new
				// unassigned rows are written.
				UpdateFlattenedRows(unassignedRowsToSave, transaction);
			}
			// The deviation scheme is read for the whole week, from the week start to six days
			// later, inclusive.
			DateTime weekStartDate = BusinessFunction.CreateDate(filters.WeekStart);
			if (unassignedRowsToSave.Count > 0)
			{
				OrganisationAssignmentProperties deviationSchemeOrganisationAssignment = _setupService.GetDeviationSchemeOrganisationAssignment(filters.WorkLocationId, filters.CompanyDepartment1Id, filters.CompanyDepartment2Id, filters.CompanyDepartment3Id);

				unassignedRowsScheme = _baseDataService.GetDeviationSchemeInfo(deviationSchemeOrganisationAssignment.WorkLocation, deviationSchemeOrganisationAssignment.CompanyDepartment1, deviationSchemeOrganisationAssignment.CompanyDepartment2,
					deviationSchemeOrganisationAssignment.CompanyDepartment3, weekStartDate, weekStartDate.AddDays(6), transaction);
				SaveNewUnassignedRowChangesAndHandleFlattening(unassignedRowsToSave, unassignedRowsScheme, transaction);
				SaveEmployeeTagForGeneratedShifts(unassignedRowsToSave);
				SaveUpdatedUnassignedRowChanges(unassignedRowsToSave);
				SaveDeletedUnassignedRows(unassignedRowsToSave);
			}

			if (employeeRowsToSave.Count > 0)
			{
				// The unassigned scheme is passed on. When no unassigned rows are saved it stays
				// null, and the employee save must handle that null.
				SaveNewEmployeeRowChanges(employeeRowsToSave, unassignedRowsScheme, transaction);
				SaveUpdatedEmployeeRowChanges(employeeRowsToSave, weekStartDate, transaction);
				SaveDeletedEmployeeRows(employeeRowsToSave, weekStartDate, transaction);
			}

			changeResult = new WorkScheduleOverviewRowsChangeResult();

			// The view result is filled after all row changes are stored, so it reflects the saved
			// state.
			SaveWorkScheduleOverviewView(changeResult.CreateNewViewResult, filters, rowsToSave, transaction);

			CopyRosterForEmployees(filters.CommonOrganisationIdList);

			//Notify
			if (rowsToSave.Any(delegate (WorkScheduleRow x) { return !x.ShiftAccepted; }))
			{
				List<WorkScheduleRow> validRows = rowsToSave.FindAll(delegate (WorkScheduleRow x) { return x.IsSaved; });

				if (!skipSchedulingAuditLog)
					_auditLogService.WriteAuditLogForSaveAndNotify(false, validRows, filters);
			}
			else
			{
				_auditLogService.WriteAuditLogForSaveAndNotify(false, rowsToSave, filters);
			}
			return changeResult;
		}
		#endregion

		#region NewUnassignedRowChanges

		/// <summary>
		/// Stores unassigned shifts. It adds missing day types, workplaces and jobs on shift,
		/// applies job-on-shift mappings, sends vacancy notifications, and then sets flatten,
		/// timesheet and to-be-replaced values. The scheme info must not be null.
		/// </summary>
		private void SaveNewUnassignedRowChangesAndHandleFlattening(List<WorkScheduleRow> rowsToSave, OverviewDeviationSchemeInfo schemeInfo,
			ITransactionHelper t)
		{
			List<string> commandStringList = new List<string>();
			IWorkScheduleOverviewService workScheduleOverviewService = (IWorkScheduleOverviewService)t.GetTransactionObject(typeof(IWorkScheduleOverviewService));

			// Get in use workplace job and overtime behaviours
			List<StatusItemDataSource> overtimeBehaviours = GetInUseOvertimeBehaviours(schemeInfo, null, t);
			List<StatusItemDataSource> workplaces = GetInUseWorkplaces(schemeInfo, null, t);
			List<StatusItemDataSource> jobs = GetInUseJobs();
			List<StatusItemDataSource> jobOnShifts = null;

			bool overtimeBehaviourUpdated = false;
			bool workplaceUpdated = false;
			JobOnShiftSetting settingForJobOnShift = _setupService.GetJobOnShiftSettingForUnassignedWorkSchedule(schemeInfo.WorkLocationId,
				schemeInfo.CompanyDepartment1Id, schemeInfo.CompanyDepartment2Id, schemeInfo.CompanyDepartment3Id);

			foreach (WorkScheduleRow row in rowsToSave)
			{
				// Check if any new overtime behaviour or workplace exists, add it to item data source list
				if (IsNewOvertimeBehaviour(row, overtimeBehaviours))
				{
					StatusItemDataSource overtimeBehaviour = AddNewOvertimeBehaviourToList(row, overtimeBehaviours);

					OrganisationAssignment withinDepartment = OrganisationFilter.GetBestMatchingOrganisation(schemeInfo.WorkLocationId, schemeInfo.CompanyDepartment1Id, schemeInfo.CompanyDepartment2Id, schemeInfo.CompanyDepartment3Id);
					OrganisationAssignment withinGrossDepartment = OrganisationFilter.GetGrossOrgAssignment(schemeInfo.WorkLocationId, schemeInfo.CompanyDepartment1Id, schemeInfo.CompanyDepartment2Id, schemeInfo.CompanyDepartment3Id);

					// The day type is created with the short name as both its name and its short
					// name. The new ID is written back into the list entry, so later Find calls on
					// this list return it.
					overtimeBehaviour.ID = _baseDataService.AddDayType(overtimeBehaviour.ShortName, overtimeBehaviour.ShortName, withinDepartment, withinGrossDepartment, t);
					overtimeBehaviourUpdated = true;
				}

				if (IsNewWorkplace(row, workplaces))
				{
					StatusItemDataSource workplace = AddNewWorkplaceToList(row, workplaces);

					OrganisationAssignmentProperties organisation = GetOrganisationAssignment(workplace.OrganisationAssignment);

					workplace.ID = _setupService.CreateWorkPlace(workplace.ShortName, organisation.WorkLocation, organisation.CompanyDepartment1, organisation.CompanyDepartment2,
						organisation.CompanyDepartment3, t);
					workplaceUpdated = true;
				}
			}

			// Cache invalidation runs once after all new day types and workplaces are created. The
			// command strings below are built against the updated lists.
			if (overtimeBehaviourUpdated || workplaceUpdated)
			{
				workScheduleOverviewService.InvalidateOvertimeAndWorkplaceCache(schemeInfo.WorkLocationId, schemeInfo.CompanyDepartment1Id,
					schemeInfo.CompanyDepartment2Id, schemeInfo.CompanyDepartment3Id, t);
			}

			// The job-on-shift list is loaded at most once, and only when a row brings a new short
			// name. Each addition saves the whole list again. Matching a short name already in the
			// list ignores case.
			foreach (WorkScheduleRow row in rowsToSave)
			{
				// Do not save employee shifts here
				if (row.EmployeeNumber > 0)
				{
					continue;
				}

				// Add new job on shift
				if (IsNewJobOnShift(row))
				{
					if (jobOnShifts == null)
					{
						jobOnShifts = GetInUseJobOnShifts(settingForJobOnShift.Id, t);
					}

					if (jobOnShifts.Find(delegate(StatusItemDataSource item)
					{ return item.ShortName.Equals(row.JobOnShift, StringComparison.CurrentCultureIgnoreCase); }) == null)
					{
						jobOnShifts.Add(new StatusItemDataSource(row.JobOnShift, row.JobOnShift, settingForJobOnShift.Id.ToString()));

						_setupService.SaveJobOnShiftList(schemeInfo.WorkLocationId, schemeInfo.CompanyDepartment1Id, schemeInfo.CompanyDepartment2Id, schemeInfo.CompanyDepartment3Id, jobOnShifts, t);
					}
				}

				string commandString = workScheduleOverviewService.GetCommandStringForUpdatedShift(row, row.JobOnShift, overtimeBehaviours.Find(delegate (StatusItemDataSource item) { return string.Equals(item.Name, row.OvertimeBehaviourName, StringComparison.CurrentCultureIgnoreCase); }).ID,
					jobs.Find(delegate (StatusItemDataSource item) { return string.Equals(item.Name, row.Job, StringComparison.CurrentCultureIgnoreCase); }).ID, workplaces.Find(delegate (StatusItemDataSource item) { return string.Equals(item.Name, row.Workplace, StringComparison.CurrentCultureIgnoreCase); }).ID);
				
				if (commandString != null)
					commandStringList.Add(commandString);

			}

			// The job-on-shift mapping overwrites the row's times, workplace and job after the
			// update commands are built but before the new-shift commands. So update commands use
			// the row as sent, and new-shift commands and notifications use the mapped values.
			// These values are changed on the caller's row objects, so later steps in the save
			// also see them.
			foreach(WorkScheduleRow row in rowsToSave)
			{
				if (string.IsNullOrEmpty(row.JobOnShift))
				{
					continue;
				}

				JobOnShiftsMapping jobOnShiftMapping = _setupService.GetJObOnShiftsMapping(row.JobOnShift, schemeInfo.WorkLocationId, 
					schemeInfo.CompanyDepartment1Id, schemeInfo.CompanyDepartment2Id, schemeInfo.CompanyDepartment3Id);

				if (jobOnShiftMapping != null)
				{
					// Start and end are replaced only as a pair. A mapping that has just one of
					// them leaves both times unchanged.
					if (jobOnShiftMapping.StartTime != null && jobOnShiftMapping.EndTime != null)
					{
						row.StartTime = jobOnShiftMapping.StartTime;
						row.EndTime = jobOnShiftMapping.EndTime;
					}

					if (jobOnShiftMapping.Workplace != null)
					{
						row.Workplace = jobOnShiftMapping.Workplace;
					}

					if (jobOnShiftMapping.Job != null)
					{
						row.Job = jobOnShiftMapping.Job;
					}
				}
			}

			// Save Unassigned shifts
			foreach (WorkScheduleRow row in rowsToSave)
			{
				// Do not save employee shifts here
				if (row.EmployeeNumber > 0)
				{
					continue;
				}

				string commandString = workScheduleOverviewService.GetCommandStringForNewShift(row, overtimeBehaviours.Find(delegate (StatusItemDataSource item) { return string.Equals(item.Name, row.OvertimeBehaviourName, StringComparison.CurrentCultureIgnoreCase); }).ID,
					jobs.Find(delegate (StatusItemDataSource item) { return string.Equals(item.Name, row.Job, StringComparison.CurrentCultureIgnoreCase); }).ID, workplaces.Find(delegate (StatusItemDataSource item) { return string.Equals(item.Name, row.Workplace, StringComparison.CurrentCultureIgnoreCase); }).ID);
				if (commandString != null)
					commandStringList.Add(commandString);

				// The service is resolved again from the transaction for each row, so
				// SaveJobOnShift runs on the transaction's own instance.
				workScheduleOverviewService = (IWorkScheduleOverviewService)t.GetTransactionObject(typeof(IWorkScheduleOverviewService));

				var parentId = workScheduleOverviewService.SaveJobOnShift(row, t);

				// A vacancy notification is sent only when all of these hold: the shift is not a
				// matrix shift, the "IG" override is enabled, a job-on-shift setting exists with
				// notifications enabled, notifications are either always on or enabled for this
				// mapping, and the job-on-shift short name starts with "IG".
				if (row.MatrixShiftFlag == false)
				{
					#region Shift Notification
					var overrideStatus = GetOverrideStatus("IG");

					if (overrideStatus == OverrideStatus.Enabled)
					{

						if (settingForJobOnShift != null)
						{
							if (settingForJobOnShift.ShiftNotificationEnabled)
							{
								string shortName = row.JobOnShift;

								JobOnShiftsMapping jobOnShiftMapping = GetJObOnShiftsMapping(shortName, schemeInfo.WorkLocationId, schemeInfo.CompanyDepartment1Id, schemeInfo.CompanyDepartment2Id, schemeInfo.CompanyDepartment3Id);
								if (settingForJobOnShift.ShiftNotificationAlways || (jobOnShiftMapping.SendShiftNotification == true))
								{
									if (shortName.StartsWith("IG"))
									{
										// Splitting on ':' expects at least hour and minute parts.
										// Anything beyond the first two parts is dropped from
										// ScheduleHour.
										string[] startDateStr = row.StartTime.Split(':');
										string[] endDateStr = row.EndTime.Split(':');

										bool.TryParse(settingForJobOnShift.ShiftNotificationAlwaysGlobalCompanyDepartmentEnabled.ToString(), out bool globalCompanyDepartment);


										// The setting is replaced by the defaulted one. Rows
										// handled later in this loop see the defaulted values.
										settingForJobOnShift = setDefaultMustBeReplacedSettings(settingForJobOnShift);
										var shift = new ShiftHead()
										{
											Id = parentId,
											FixedAbsenceType = new FixedAbsenceType()
											{
												ShortName = shortName,
												AbsenceType = jobOnShiftMapping.AvailabilityTypeId.ToString()
											},
											Job = jobs.Find(delegate (StatusItemDataSource item) { return string.Equals(item.ShortName, row.Job, StringComparison.CurrentCultureIgnoreCase); }).ShortName,
											CompanyDepartment1 = new CompanyDepartment1()
											{
												CompanyDepartment1 = schemeInfo.CompanyDepartment1,
												companydepartment1lpuniq = schemeInfo.CompanyDepartment1Id,
											},
											CompanyDepartment2 = new CompanyDepartment2()
											{
												CompanyDepartment2 = schemeInfo.CompanyDepartment2,
												companydepartment2lpuniq = schemeInfo.CompanyDepartment2Id,
											},
											CompanyDepartment3 = new CompanyDepartment3()
											{
												CompanyDepartment3 = schemeInfo.CompanyDepartment3,
												companydepartment3lpuniq = schemeInfo.CompanyDepartment3Id,
											},
											WorkLocation = new WorkLocation()
											{
												WorkingLocation = schemeInfo.WorkLocation,
												workinglocationlpuniq = schemeInfo.WorkLocationId
											},
											Workplace = workplaces.Find(delegate (StatusItemDataSource item) { return string.Equals(item.ShortName, row.Workplace, StringComparison.CurrentCultureIgnoreCase); }).ShortName,
											OvertimeBehaviour = row.OvertimeBehaviourName,
											ShiftTimeBegin = new ShiftTime()
											{
												ScheduleHour = startDateStr[0] + ':' + startDateStr[1],
												ShiftStartDate = BusinessFunction.CreateDate(parentId != null && row.CustomBeginDate != null ? row.CustomBeginDate : row.Date)
											},
											ShiftTimeEnd = new ShiftTime()
											{
												ScheduleHour = endDateStr[0] + ':' + endDateStr[1],
												ShiftStartDate = BusinessFunction.CreateDate(parentId != null && row.CustomEndDate != null ? row.CustomEndDate : row.Date)
											},
											ShiftNotifcationIsGlobalCompanyDepartmentSetting = globalCompanyDepartment
										};
										SendNotificationForDeviation(shift, t);
									}
								}
							}
						}
					}
					#endregion
				}
			}

			foreach (WorkScheduleRow row in rowsToSave)
			{
				// Do not save employee shifts here
				if (row.EmployeeNumber > 0)
				{
					continue;
				}

				SaveOrRemoveFlattenStatus(row, t);

				// A type of zero or below means "not set", and the default overtime handling type
				// is used instead. The compensation time type below follows the same rule.
				int overtimeAdvantageType = row.OvertimeAdvantageTypeOnCall;
				if (overtimeAdvantageType <= 0)
				{
					overtimeAdvantageType = _baseDataService.GetDefaultOvertimeHandlingType().Id;
				}
				OTOvertimeAndOnCallTypeAssignmentProperties overtimeAdvantageTypeAssignmentFor = _baseDataService.GetOvertimeAndOnCallTypeAssignment(overtimeAdvantageType, row.DateTime);

				int compensationTimeType = row.CompensationTimeType;
				if (compensationTimeType <= 0)
				{
					compensationTimeType = _baseDataService.GetDefaultCompensationTimeType().Id;
				}
				OTCompensationTimeTypeAssignmentProperties compensationTimeTypeAssignmentFor = _baseDataService.GetCompensationTimeTypeAssignment(compensationTimeType, row.DateTime);
				// An empty ToBeReplaced unassigns the shift. Only the exact string "true" marks
				// the shift as to be replaced; any other value, including null, stores false.
				if (row.ToBeReplaced == "")
				{
					UnassignUnwantedShift(row.RowKey, t);
				}

				// Timesheet values and the to-be-replaced flag are written only when a
				// compensation time type assignment exists for the row's date.
				if (compensationTimeTypeAssignmentFor != null)
				{
					// Deviation is compared as text, so only "12" and "13" match. These two
					// deviations keep the flatten flag unset; all others set it.
					if (row.Deviation == 12.ToString() || row.Deviation == 13.ToString())
					{
						UpdateValuesInTimeSheet(row.RowKey, OBBeregningsforeskrift.Skal, OBCPrefiks.Overtidstillegg, overtimeAdvantageTypeAssignmentFor.OvertimeHandlingType.ShortName, "0", "0", 0, "0", compensationTimeTypeAssignmentFor.CompensationTimeType.Prefix,
							compensationTimeTypeAssignmentFor.CompensationTimeType.ShortName, "0", "0", 0, "0", OBDeloppgjorBehandling.Ikke, upSetFlattenForShift: false);
					}
					else
					{
						UpdateValuesInTimeSheet(row.RowKey, OBBeregningsforeskrift.Skal, OBCPrefiks.Overtidstillegg, overtimeAdvantageTypeAssignmentFor.OvertimeHandlingType.ShortName, "0", "0", 0, "0", compensationTimeTypeAssignmentFor.CompensationTimeType.Prefix,
							compensationTimeTypeAssignmentFor.CompensationTimeType.ShortName, "0", "0", 0, "0", OBDeloppgjorBehandling.Ikke, upSetFlattenForShift: true);
					}
					if (row.ToBeReplaced == "true")
					{
						SaveToBeReplacedCellValue(row.RowKey, true);
					}
					else
					{
						SaveToBeReplacedCellValue(row.RowKey, false);
					}
				}
			}

			// The overtime peak recalculation is appended last so it runs after every shift
			// command in the batch.
			commandStringList.Add("OvertimeAccount.RecalculatePlusOvertimePeak");
			ExecuteCommand(commandStringList, t);

		}

		#endregion

		#region NewEmployeeRowChanges

		/// <summary>
		/// Stores new and changed employee shifts. It creates any missing day types, workplaces and
		/// jobs on shift, and sends vacancy notifications for qualifying rows.
		/// </summary>
		private void SaveNewEmployeeRowChanges(List<WorkScheduleRow> rowsToSave, OverviewDeviationSchemeInfo schemeInfo, ITransactionHelper t)
		{
			List<string> commandStringList = new List<string>();
			List<WorkScheduleRow> unusedStatusRows = GetUnusedStatusRows(t);
			List<StatusItemDataSource> overtimeBehaviours = GetInUseOvertimeBehaviours(schemeInfo, null, t);
			List<StatusItemDataSource> workplaces = GetInUseWorkplaces(schemeInfo, null, t);
			List<StatusItemDataSource> jobs = GetInUseJobs();
			List<StatusItemDataSource> jobOnShifts = null;

			JobOnShiftSetting settingForJobOnShift = _setupService.GetJobOnShiftSettingForUnassignedWorkSchedule(schemeInfo.WorkLocationId,
				schemeInfo.CompanyDepartment1Id, schemeInfo.CompanyDepartment2Id, schemeInfo.CompanyDepartment3Id);

			foreach (WorkScheduleRow row in rowsToSave)
			{
				// Check if any new overtime behaviour or workplace exists, add it to item data source list
				if (IsNewOvertimeBehaviour(row, overtimeBehaviours))
				{
					StatusItemDataSource overtimeBehaviour = AddNewOvertimeBehaviourToList(row, overtimeBehaviours);

					OrganisationAssignment withinDepartment = OrganisationFilter.GetBestMatchingOrganisation(schemeInfo.WorkLocationId, schemeInfo.CompanyDepartment1Id, schemeInfo.CompanyDepartment2Id, schemeInfo.CompanyDepartment3Id);
					OrganisationAssignment withinGrossDepartment = OrganisationFilter.GetGrossOrgAssignment(schemeInfo.WorkLocationId, schemeInfo.CompanyDepartment1Id, schemeInfo.CompanyDepartment2Id, schemeInfo.CompanyDepartment3Id);
					// Unlike the unassigned path, the cache here is invalidated right after each
					// new day type or workplace is created.
					IWorkScheduleOverviewService workScheduleOverviewService = (IWorkScheduleOverviewService)t.GetTransactionObject(typeof(IWorkScheduleOverviewService));
					overtimeBehaviour.ID = _baseDataService.AddDayType(overtimeBehaviour.ShortName, overtimeBehaviour.ShortName, withinDepartment, withinGrossDepartment, t);
					workScheduleOverviewService.InvalidateOvertimeAndWorkplaceCache(schemeInfo.WorkLocationId, schemeInfo.CompanyDepartment1Id, 
						schemeInfo.CompanyDepartment2Id, schemeInfo.CompanyDepartment3Id, t);
				}

				if (IsNewWorkplace(row, workplaces))
				{
					StatusItemDataSource workplace = AddNewWorkplaceToList(row, workplaces);

					OrganisationAssignmentProperties organisation = GetOrganisationAssignment(workplace.OrganisationAssignment);
					IWorkScheduleOverviewService workScheduleOverviewService = (IWorkScheduleOverviewService)t.GetTransactionObject(typeof(IWorkScheduleOverviewService));
					workplace.ID = _setupService.CreateWorkPlace(workplace.ShortName, organisation.WorkLocation, organisation.CompanyDepartment1, organisation.CompanyDepartment2,
						organisation.CompanyDepartment3, t);

					workScheduleOverviewService.InvalidateOvertimeAndWorkplaceCache(schemeInfo.WorkLocationId, schemeInfo.CompanyDepartment1Id,
						schemeInfo.CompanyDepartment2Id, schemeInfo.CompanyDepartment3Id, t);

				}
			}
			foreach (WorkScheduleRow row in rowsToSave)
			{
				// Add new job on shift
				if (IsNewJobOnShift(row) && schemeInfo != null)
				{
					if (jobOnShifts == null)
					{
						jobOnShifts = GetInUseJobOnShifts(settingForJobOnShift.Id, t);
					}

					if (jobOnShifts.Find(delegate(StatusItemDataSource item)
					{ return item.ShortName.Equals(row.JobOnShift, StringComparison.CurrentCultureIgnoreCase); }) == null)
					{
						jobOnShifts.Add(new StatusItemDataSource(row.JobOnShift, row.JobOnShift, settingForJobOnShift.Id.ToString()));

						_setupService.SaveJobOnShiftList(schemeInfo.WorkLocationId, schemeInfo.CompanyDepartment1Id, schemeInfo.CompanyDepartment2Id, schemeInfo.CompanyDepartment3Id, jobOnShifts, t);
					}
				}

				string commandString = GetCommandStringForUpdatedShift(row, row.JobOnShift, overtimeBehaviours.Find(delegate(StatusItemDataSource item)
				{ return string.Equals(item.Name, row.OvertimeBehaviourName, StringComparison.CurrentCultureIgnoreCase); }).ID,
					jobs.Find(delegate(StatusItemDataSource item) { return string.Equals(item.Name, row.Job, StringComparison.CurrentCultureIgnoreCase); }).ID, workplaces.Find(delegate(StatusItemDataSource item)
				{ return string.Equals(item.Name, row.Workplace, StringComparison.CurrentCultureIgnoreCase); }).ID);
				if (commandString != null)
					commandStringList.Add(commandString);
			}
			foreach (WorkScheduleRow row in rowsToSave)
			{
				string commandString = GetCommandStringForNewShift(row, overtimeBehaviours.Find(delegate(StatusItemDataSource item)
				{ return string.Equals(item.Name, row.OvertimeBehaviourName, StringComparison.CurrentCultureIgnoreCase); }).ID,
					jobs.Find(delegate(StatusItemDataSource item) { return string.Equals(item.Name, row.Job, StringComparison.CurrentCultureIgnoreCase); }).ID, workplaces.Find(delegate(StatusItemDataSource item)
				{ return string.Equals(item.Name, row.Workplace, StringComparison.CurrentCultureIgnoreCase); }).ID);
				if (commandString != null)
					commandStringList.Add(commandString);

				IWorkScheduleOverviewService workScheduleOverviewService = ResolveService<IWorkScheduleOverviewService>();
				var parentId = workScheduleOverviewService.SaveJobOnShift(row, t);
				// Vacancy notifications on this path are sent only for rows with a negative
				// employee number.
				if (row.EmployeeNumber < 0)
				{
					#region Shift Notification
					if (row.MatrixShiftFlag == false)
					{
						var overrideStatus = GetOverrideStatus("IG");
						if (overrideStatus == OverrideStatus.Enabled)
						{
							// With no unassigned scheme, the deviation scheme for the row's date
							// supplies the organisation used for the mapping and the notification.
							var overrideSchemeInfo = schemeInfo ?? _setupService.GetDeviationScheme(row.Date);

							if (settingForJobOnShift != null)
							{
								if (settingForJobOnShift.ShiftNotificationEnabled)
								{
									string shortName = row.JobOnShift;
									JobOnShiftsMapping jobOnShiftMapping = GetJObOnShiftsMapping(shortName, overrideSchemeInfo.WorkLocationId, overrideSchemeInfo.CompanyDepartment1Id, overrideSchemeInfo.CompanyDepartment2Id, overrideSchemeInfo.CompanyDepartment3Id);

									if (settingForJobOnShift.ShiftNotificationAlways || (jobOnShiftMapping.SendShiftNotification == true))
									{
										if (shortName.StartsWith("IG"))
										{
											string[] startDateStr = row.StartTime.Split(':');
											string[] endDateStr = row.EndTime.Split(':');

											bool.TryParse(settingForJobOnShift.ShiftNotificationAlwaysGlobalCompanyDepartmentEnabled.ToString(), out bool globalCompanyDepartment);


											settingForJobOnShift = setDefaultMustBeReplacedSettings(settingForJobOnShift);
											var shift = new ShiftHead()
											{
												Id = parentId,
												FixedAbsenceType = new FixedAbsenceType()
												{
													ShortName = shortName,
													AbsenceType = jobOnShiftMapping.AvailabilityTypeId.ToString()
												},
												Job = jobs.Find(delegate (StatusItemDataSource item) { return string.Equals(item.ShortName, row.Job, StringComparison.CurrentCultureIgnoreCase); }).ShortName,
												CompanyDepartment1 = new CompanyDepartment1()
												{
													CompanyDepartment1 = overrideSchemeInfo.CompanyDepartment1,
													companydepartment1lpuniq = overrideSchemeInfo.CompanyDepartment1Id,
												},
												CompanyDepartment2 = new CompanyDepartment2()
												{
													CompanyDepartment2 = overrideSchemeInfo.CompanyDepartment2,
													companydepartment2lpuniq = overrideSchemeInfo.CompanyDepartment2Id,
												},
												CompanyDepartment3 = new CompanyDepartment3()
												{
													CompanyDepartment3 = overrideSchemeInfo.CompanyDepartment3,
													companydepartment3lpuniq = overrideSchemeInfo.CompanyDepartment3Id,
												},
												WorkLocation = new WorkLocation()
												{
													WorkingLocation = overrideSchemeInfo.WorkLocation,
													workinglocationlpuniq = overrideSchemeInfo.WorkLocationId
												},
												Workplace = workplaces.Find(delegate (StatusItemDataSource item) { return string.Equals(item.ShortName, row.Workplace, StringComparison.CurrentCultureIgnoreCase); }).ShortName,
												OvertimeBehaviour = row.OvertimeBehaviourName,
												ShiftTimeBegin = new ShiftTime()
												{
													ScheduleHour = startDateStr[0] + ':' + startDateStr[1],
													ShiftStartDate = BusinessFunction.CreateDate(parentId != null && row.CustomBeginDate != null ? row.CustomBeginDate : row.Date)
												},
												ShiftTimeEnd = new ShiftTime()
												{
													ScheduleHour = endDateStr[0] + ':' + endDateStr[1],
													ShiftStartDate = BusinessFunction.CreateDate(parentId != null && row.CustomEndDate != null ? row.CustomEndDate : row.Date)
												},
												ShiftNotifcationIsGlobalCompanyDepartmentSetting = globalCompanyDepartment
											};
											SendNotificationForDeviation(shift, t);
										}
									}
								}
							}
						}
					}
					#endregion
				}
			}
			// The first batch, with its own peak recalculation, runs before flatten and timesheet
			// updates. The list is then reset so these commands are not run twice at the end.
			if (rowsToSave.Count > 0)
			{
				commandStringList.Add("OvertimeAccount.RecalculatePlusOvertimePeak");

				ExecuteCommand(commandStringList, t);

				commandStringList = new List<string>();
			}

			foreach (WorkScheduleRow row in rowsToSave)
			{
				SaveOrRemoveFlattenStatus(row, t);

				int overtimeAdvantageType = row.OvertimeAdvantageTypeOnCall;
				if (overtimeAdvantageType <= 0)
				{
					overtimeAdvantageType = _baseDataService.GetDefaultOvertimeHandlingType().Id;
				}
				OTOvertimeAndOnCallTypeAssignmentProperties overtimeAdvantageTypeAssignmentFor = _baseDataService.GetOvertimeAndOnCallTypeAssignment(overtimeAdvantageType, row.DateTime);

				int compensationTimeType = row.CompensationTimeType;
				if (compensationTimeType <= 0)
				{
					compensationTimeType = _baseDataService.GetDefaultCompensationTimeType().Id;
				}
				OTCompensationTimeTypeAssignmentProperties compensationTimeTypeAssignmentFor = _baseDataService.GetCompensationTimeTypeAssignment(compensationTimeType, row.DateTime);
				if (row.ToBeReplaced == "")
				{
					UnassignUnwantedShift(row.RowKey, t);
				}

				if (compensationTimeTypeAssignmentFor != null)
				{
					if (row.Deviation == 12.ToString() || row.Deviation == 13.ToString())
					{
						UpdateValuesInTimeSheet(row.RowKey, OBBeregningsforeskrift.Skal, OBCPrefiks.Overtidstillegg, overtimeAdvantageTypeAssignmentFor.OvertimeHandlingType.ShortName, "0", "0", 0, "0", compensationTimeTypeAssignmentFor.CompensationTimeType.Prefix,
							compensationTimeTypeAssignmentFor.CompensationTimeType.ShortName, "0", "0", 0, "0", OBDeloppgjorBehandling.Ikke, upSetFlattenForShift: false);
					}
					else
					{
						UpdateValuesInTimeSheet(row.RowKey, OBBeregningsforeskrift.Skal, OBCPrefiks.Overtidstillegg, overtimeAdvantageTypeAssignmentFor.OvertimeHandlingType.ShortName, "0", "0", 0, "0", compensationTimeTypeAssignmentFor.CompensationTimeType.Prefix,
							compensationTimeTypeAssignmentFor.CompensationTimeType.ShortName, "0", "0", 0, "0", OBDeloppgjorBehandling.Ikke, upSetFlattenForShift: true);
					}
					// The to-be-replaced cell is written only for rows with a positive employee
					// number.
					if (row.EmployeeNumber > 0 && row.ToBeReplaced == "true")
					{
						SaveToBeReplacedCellValue(row.RowKey, true);
					}
					else if(row.EmployeeNumber > 0)
					{
						SaveToBeReplacedCellValue(row.RowKey, false);
					}
				}
			}

			// A second recalculation follows the flatten and timesheet updates.
			commandStringList.Add("OvertimeAccount.RecalculatePlusOvertimePeak");
			ExecuteCommand(commandStringList, t);
		}

		#endregion

		#endregion
	}
}
