using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.DataAccess.Fravaer;
using Calmeria.Resources;
using Calmeria.Service.AbsenceCheck;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Assignments;
using Calmeria.Service.Grunndata;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.Service.Fravaer
{
	[LogAttribute]
	public class VacationTransferRequestService
	{
		private readonly VacationTransferRequestSqlDb _db = new VacationTransferRequestSqlDb();
		private readonly EmployeeService _employeeService = new EmployeeService();
		private readonly AuditLogService _auditLogService = new AuditLogService();
		private readonly GrunndataService _grunndataService = new GrunndataService();
		private readonly FravaersPlanService _fravaersPlanService = new FravaersPlanService();
		private readonly AbsenceCheckService _absenceCheckService = new AbsenceCheckService();
		private readonly AssignmentsService _assignmentsService = new AssignmentsService();

		/// <summary>
		/// Request a vacation transfer between years for the given employee
		/// 
		/// This saves a new request, with the year this method is called in as RequestedYear
		/// </summary>
		/// <param name="employeeId"></param>
		/// <param name="vacationAmount"></param>
		/// <param name="comment"></param>
		/// <returns></returns>
		public VacationTransferRequestCargo RequestVacationTransferForEmployee(int employeeId, double vacationAmount, string comment)
		{
			return RequestVacationTransferForEmployee(employeeId, vacationAmount, comment, null);
		}

		/// <summary>
		/// Request a vacation transfer between years for the given employee
		/// 
		/// This saves a new request, with the year this method is called in as RequestedYear
		/// </summary>
		/// <param name="employeeId"></param>
		/// <param name="vacationAmount"></param>
		/// <param name="comment"></param>
		/// <param name="transaction"></param>
		/// <returns></returns>
		internal VacationTransferRequestCargo RequestVacationTransferForEmployee(int employeeId, double vacationAmount, string comment, ITransactionHelper transaction)
		{
			// The current time is read once so that RequestedYear and RequestedDate always come
			// from the same instant, even across midnight on New Year's Eve.
			var requestedDate = TimeProvider.CurrentTime.Now();
			var requestedYear = requestedDate.Year;

			// Amounts below 1.0 are rejected. The message names the range 1 to 99, but only the
			// lower bound is checked here.
			if (vacationAmount < 1.0)
			{
				throw new ValidationException(string.Format(WinTid.ValueMustBeBetween.ToLowerInvariant(), 1, 99));
			}

			VacationTransferRequestCargo requestCargo = null;

			// When a transaction is passed in, the work joins it; with null, the wrapper runs the
			// work on its own transaction.
			DataHelper.TransactionWrapper((transaction), t =>
			 {
				 // The rule only bites in January: if the employee's last transferred year is not
				 // the previous year, a request made in January is refused. Example: a request on
				 // 15 January 2025 needs VacationTransferYear 2024; from February on the check
				 // does not block.
				 if (_employeeService.GetEmployee(employeeId, t).VacationTransferYear != requestedYear - 1)
				 {
					 if (requestedDate.Month == 1) // cant request a transfer, if the previous year hasn't been transferred
					 {
						 throw new ValidationException(WinTid.RequestingVacationTransferIsNotAllowedUntilPreviousYearIsTransferred);
					 }
				 }

				 requestCargo = new VacationTransferRequestCargo
				 {
					 EmployeeId = employeeId,
					 RequestedYear = requestedYear,
					 RequestedDate = requestedDate,
					 RequestedVacationAmount = vacationAmount,
					 UserComment = comment
				 };
				 // Saving goes through the insert-or-update path, so a second request in the same
				 // year overwrites the first instead of adding a row; the audit entry is still
				 // written for each call.
				 SaveVacationTransferRequest(requestCargo, t);
				 AuditLogTransferRequest(requestCargo, t);
			 });

			return requestCargo;
		}

		/// <summary>
		/// Records the requested year and day count against the employee. It is written inside the
		/// caller's transaction, so a failed save leaves no audit entry.
		/// </summary>
		private void AuditLogTransferRequest(VacationTransferRequestCargo request, ITransactionHelper transaction)
		{
			var data = new Dictionary<AuditLogDataKey, List<AuditLogCargoData>>
			{
				{ AuditLogDataKey.Year, new List<AuditLogCargoData>()
					{
						new AuditLogCargoData(newValue: request.RequestedYear.ToString())
					}
				},
				{ AuditLogDataKey.Amount, new List<AuditLogCargoData>()
					{
						new AuditLogCargoData(newValue: request.RequestedVacationAmount.ToString())
					}
				}
			};

			var auditCargo = AuditLogService.CreateAuditLogEntry(
				AuditIdentity.FromEmployee(request.EmployeeId),
				AuditEventType.VacationTransferRequest,
				data,
				TimeProvider.CurrentTime.Today());

			_auditLogService.SaveNewLogEntry(auditCargo, transaction);
		}

		/// <summary>
		/// Same data as the request entry but a different event type, so request and approval can
		/// be told apart in the audit trail for the same year.
		/// </summary>
		private void AuditLogTransferRequestApproval(VacationTransferRequestCargo request, ITransactionHelper transaction)
		{
			var data = new Dictionary<AuditLogDataKey, List<AuditLogCargoData>>
			{
				{ AuditLogDataKey.Year, new List<AuditLogCargoData>()
					{
						new AuditLogCargoData(newValue: request.RequestedYear.ToString())
					}
				},
				{ AuditLogDataKey.Amount, new List<AuditLogCargoData>()
					{
						new AuditLogCargoData(newValue: request.RequestedVacationAmount.ToString())
					}
				}
			};

			var auditCargo = AuditLogService.CreateAuditLogEntry(
				AuditIdentity.FromEmployee(request.EmployeeId),
				AuditEventType.VacationTransferRequestApproved,
				data,
				TimeProvider.CurrentTime.Today());

			_auditLogService.SaveNewLogEntry(auditCargo, transaction);
		}


		/// <summary>
		/// Save vacation transfer request
		/// If it previously is saved this update it
		/// Otherwise insert a new one
		/// </summary>
		/// <param name="updatedRequest"></param>
		public void SaveVacationTransferRequest(VacationTransferRequestCargo updatedRequest)
		{
			SaveVacationTransferRequest(updatedRequest, null);
		}

		/// <summary>
		/// Save vacation transfer request
		/// </summary>
		/// <param name="updatedRequest"></param>
		/// <param name="transaction"></param>
		internal void SaveVacationTransferRequest(VacationTransferRequestCargo updatedRequest, ITransactionHelper transaction)
		{
			DataHelper.TransactionWrapper(transaction, t =>
			 {
				 // A request is keyed by employee and RequestedYear; at most one exists per pair,
				 // and a save for an existing pair replaces its values, including any approval
				 // fields carried on the cargo.
				 if (_db.GetVacationTransferRequest(updatedRequest.EmployeeId, updatedRequest.RequestedYear, t) == null)
				 {
					 _db.InsertVacationTransferRequest(updatedRequest, t);
				 }
				 else
				 {
					 _db.UpdateVacationTransferRequest(updatedRequest, t);
				 }
			 });
		}

		/// <summary>
		/// Delete pending request for employee
		/// </summary>
		/// <param name="employeeId"></param>
		public void DeleteVacationTransferRequest(int employeeId)
		{
			DeleteVacationTransferRequest(employeeId, null);
		}

		/// <summary>
		/// Delete pending request for employee
		/// </summary>
		/// <param name="employeeId"></param>
		/// <param name="transaction"></param>
		internal void DeleteVacationTransferRequest(int employeeId, ITransactionHelper transaction)
		{
			DataHelper.TransactionWrapper(transaction, t =>
			 {
				 _db.DeleteVacationTransferRequest(employeeId, t);
			 });
		}

		/// <summary>
		/// Get pending vacation transfer requests
		/// 
		/// Get requests that wasn't approved, and Year is lower than the current year
		/// Limited to the employees the manager has access to
		/// </summary>
		/// <param name="managerUserId">User logged in requesting the data</param>
		/// <param name="date"></param>
		/// <returns></returns>
		public List<VacationTransferRequestDisplayCargo> GetPendingVacationTransferRequestsForManagerOnDate(string managerUserId, DateTime date)
		{
			return GetPendingVacationTransferRequestsForManagerOnDate(managerUserId, date, null);
		}

		/// <summary>
		/// Get pending vacation transfer requests
		/// 
		/// Get requests that wasn't approved, and Year is lower than the current year
		/// Limited to the employees the manager has access to
		/// </summary>
		/// <param name="managerUserId">User logged in requesting the data</param>
		/// <param name="date"></param>
		/// <param name="transaction"></param>
		/// <returns></returns>
		internal List<VacationTransferRequestDisplayCargo> GetPendingVacationTransferRequestsForManagerOnDate(string managerUserId, DateTime date, ITransactionHelper transaction)
		{
			return DataHelper.TransactionWrapper(transaction, t =>
				_db.GetPendingVacationTransferRequestsForManagerOnDate(managerUserId, date, t)
					.Select(request =>
					        	{
					        		// One employee lookup and one planned-absence count are made
					        		// per pending request, all inside the same transaction.
					        		var employee = _employeeService.GetEmployee(request.EmployeeId, t);
					        		request.VacationPlanned = GetEmployeePlannedAbsencesCount(employee, t);
					        		// Remaining after planned is remaining minus planned vacation
					        		// in the coming year. Example: 12 remaining and 4.5 planned
					        		// give 7.5; the result can be negative when more is planned
					        		// than remains.
					        		request.VacationRemainingAfterPlanned = request.VacationRemaining - request.VacationPlanned;
					        		return request;
										}).ToList());
		}

		/// <summary>
		/// List vacation transfer requests for the selected employees and yeas
		/// </summary>
		/// <param name="employeeIds"></param>
		/// <param name="year"></param>
		/// <returns></returns>
		public List<VacationTransferRequestCargo> ListVacationTransferRequestsForTheSelectedEmployeesAndYear(List<int> employeeIds, int year)
		{
			return ListVacationTransferRequestsForTheSelectedEmployeesAndYear(employeeIds, year, null);
		}

		/// <summary>
		/// List vacation transfer requests for the selected employees and yeas
		/// </summary>
		/// <param name="employeeIds"></param>
		/// <param name="year"></param>
		/// <param name="transaction"></param>
		/// <returns></returns>
		internal List<VacationTransferRequestCargo> ListVacationTransferRequestsForTheSelectedEmployeesAndYear(List<int> employeeIds, int year, ITransactionHelper transaction)
		{
			return DataHelper.TransactionWrapper(transaction, t =>
				_db.ListVacationTransferRequestsForTheSelectedEmployeesAndYear(employeeIds, year, t)
				);
		}

		/// <summary>
		/// Get vacation transfer request for employee and year
		/// </summary>
		/// <param name="employeeId"></param>
		/// <param name="year"></param>
		/// <returns></returns>
		public VacationTransferRequestCargo GetVacationTransferRequestForEmployeeAndYear(int employeeId, int year)
		{
			return GetVacationTransferRequestForEmployeeAndYear(employeeId, year, null);
		}

		/// <summary>
		/// Get vacation transfer request for employee and year
		/// </summary>
		/// <param name="employeeId"></param>
		/// <param name="year"></param>
		/// <param name="transaction"></param>
		/// <returns></returns>
		internal VacationTransferRequestCargo GetVacationTransferRequestForEmployeeAndYear(int employeeId, int year, ITransactionHelper transaction)
		{
			return DataHelper.TransactionWrapper(transaction, t =>
				_db.GetVacationTransferRequest(employeeId, year, t)
				);
		}

		/// <summary>
		/// Deletes every employees vacation transfer requests for the given dates
		/// </summary>
		/// <param name="from"></param>
		/// <param name="to"></param>
		public void DeleteVacationTransferBetweenDates(DateTime from, DateTime to)
		{
			DeleteVacationTransferBetweenDates(from, to, null);
		}

		/// <summary>
		/// Deletes every employees vacation transfer requests for the given dates
		/// </summary>
		/// <param name="from"></param>
		/// <param name="to"></param>
		/// <param name="transaction"></param>
		internal void DeleteVacationTransferBetweenDates(DateTime from, DateTime to, ITransactionHelper transaction)
		{
			// This removes requests for all employees in the range, whether approved or not.
			DataHelper.TransactionWrapper(transaction, t => _db.DeleteVacationTransferRequestBetweenDates(from, to, t));
		}

		/// <summary>
		/// Deletes vacation transfer request for employee between dates
		/// </summary>
		/// <param name="employeeId"></param>
		/// <param name="from"></param>
		/// <param name="to"></param>
		public void DeleteVacationTransferForEmployeeBetweenDates(int employeeId, DateTime from, DateTime to)
		{
			DeleteVacationTransferForEmployeeBetweenDates(employeeId, from, to, null);
		}

		/// <summary>
		/// Deletes vacation transfer request for employee between dates
		/// </summary>
		/// <param name="employeeId"></param>
		/// <param name="from"></param>
		/// <param name="to"></param>
		/// <param name="transaction"></param>
		internal void DeleteVacationTransferForEmployeeBetweenDates(int employeeId, DateTime from, DateTime to, ITransactionHelper transaction)
		{
			DataHelper.TransactionWrapper(transaction,
				t => _db.DeleteVacationTransferRequestForEmployeeBetweenDates(employeeId, from, to, t)
			);
		}

		/// <summary>
		/// Approve vacation transfer requests
		/// 
		/// If manager doesn't have access to the position or the position only has read access given, the approval is denied
		/// </summary>
		/// <param name="managerId"></param>
		/// <param name="employeeId"></param>
		/// <param name="date"></param>
		public void ApproveRequest(string managerId, int employeeId, DateTime date)
		{
			ApproveRequest(managerId, employeeId, date, null);
		}

		/// <summary>
		/// Approve vacation transfer requests
		/// 
		/// If manager doesn't have access to the position or the position only has read access given, the approval is denied
		/// </summary>
		/// <param name="managerId"></param>
		/// <param name="employeeId"></param>
		/// <param name="date">Date of request</param>
		/// <param name="transaction"></param>
		internal void ApproveRequest(string managerId, int employeeId, DateTime date, ITransactionHelper transaction)
		{
			DataHelper.TransactionWrapper(transaction,
				t =>
				{
					var positionsIncludedForUser = _assignmentsService.ListAndCacheAllUserAssignedPositionsAsMiniCargos(managerId, emptyCache: false, transaction: t).Where(position => position.Value.EmployeeId == employeeId).ToList();
					// A manager may approve only when at least one assigned position belongs to
					// this employee and at least one of those positions is not read-only. Read
					// access alone on every matching position is treated the same as having no
					// position.
					if (positionsIncludedForUser.IsNullOrEmpty() || positionsIncludedForUser.TrueForAll(position => position.Value.ReadOnly))
					{
						throw new ValidationException("Can't approve vacation transfer request for unassigned position") { ResourceName = "YouDontHaveAccessToThisPosition" };
					}

					// Approval needs at least one of the employee's positions, as assigned to this
					// manager, to be active on the request date; if every matching position is
					// inactive on that date, the approval is rejected even when write access
					// exists.
					if (positionsIncludedForUser.All(pos => !pos.Value.IsActiveOn(date)))
					{
						throw new ValidationException("Can't approve vacation transfer request for inactive employee") { ResourceName = "EmployeeNotActiveOnDates" };
					}

					// The request is looked up by the year of the given date, so the date must
					// fall in the request's RequestedYear; a date in another year finds a
					// different request or none.
					var request = _db.GetVacationTransferRequest(employeeId, date.Year, t);
					if (request is null)
					{
						throw new ValidationException("Couldn't find request!") { ResourceName = nameof(WinTid.RequestNotFound) };
					}
					// A request can be approved once only; a second approval is rejected, so
					// ApprovedDate and ApprovedBy keep the first approver.
					if (request.ApprovedDate.HasValue)
					{
						throw new ValidationException("Request already approved!") { ResourceName = nameof(WinTid.RequestAlreadyApproved) };
					}

					request.ApprovedDate = TimeProvider.CurrentTime.Today();
					request.ApprovedBy = managerId;

					// The update and the audit entry share one transaction, so either both are
					// saved or neither is.
					_db.UpdateVacationTransferRequest(request, t);
					AuditLogTransferRequestApproval(request, t);
				});
		}

		/// <summary>
		/// Get the count of avenues that an employee have planned. The count is made using the settings
		/// described at 'Revir i ferie som er planlagt / Fastsett trekkfaktor'
		/// </summary>
		/// <param name="employee">Employee</param>
		/// <param name="transaction"></param>
		/// <returns>Absence plan count</returns>
		private double GetEmployeePlannedAbsencesCount(EmployeeCargo employee, ITransactionHelper transaction)
		{
			var absenceCodeConfiguredAsVacationInGrunndataString = _grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.ferie_kode, transaction);

			// With no vacation absence code configured, planned vacation counts as 0, so remaining
			// after planned equals remaining.
			if (string.IsNullOrEmpty(absenceCodeConfiguredAsVacationInGrunndataString))
			{
				// No absence code specified in Grunndata (Fastsett trekkfaktor), return 0
				return 0;
			}

			// A configured value that is not an integer makes int.Parse throw, which fails the
			// whole pending-request listing.
			var absenceCodeConfiguredAsVacationInGrunndata = int.Parse(absenceCodeConfiguredAsVacationInGrunndataString);
			// The window runs one year ahead from the system clock's today, not from the date
			// passed to the listing or from TimeProvider.
			var dateInterval = new DateTimeInterval(DateTime.Today, DateTime.Today.AddYears(1), false);

			var fravaersPlanner =
				_fravaersPlanService.ListValidPlannedAbsencesByAbsenceCodesAndDateInterval(employee.AllPositionIds,
				                                                         new List<int> { absenceCodeConfiguredAsVacationInGrunndata },
				                                                         dateInterval, transaction);

			// Planned absences are sorted on start date before counting, and counting uses the
			// employee's day-based setting, so the result can be fractional.
			return _absenceCheckService.CountVacationForWorkingDaysInPeriod(fravaersPlanner.SortedListOnStartDateOfFravaersPlanCargos(),
			                                                  employee.VacationCountedInDays,
			                                                  transaction);
		}
	}
}
