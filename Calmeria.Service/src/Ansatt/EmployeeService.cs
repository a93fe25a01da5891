/*
 * Provides employee-level operations: staffing-licence slot checks, manager lookups, saving an
 * employee with an audit trail, clearing passwords and email addresses for resigned employees, and
 * id translations. Each public method forwards to an internal overload that takes an optional
 * ITransactionHelper. When the caller passes null, the overload works on the transaction object
 * returned by DataHelper.GetTransactionObject, aborts it on failure and finalizes it in its
 * finally block. When the caller passes a transaction, both steps are left to the caller, so
 * several calls can share one unit of work. Several checks build on
 * GetEmployeePositionsWithStaffingSetups, which returns employee positions linked to staffing
 * setups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Employee;
using Calmeria.DataAccess.Ansatt;
using Calmeria.DataAccess.Employee;
using Calmeria.DataAccess.Fravaer;
using Calmeria.Service.AbsenceCheck;
using Calmeria.Service.AML;
using Calmeria.Service.Assignments;
using Calmeria.Service.Configuration;
using Calmeria.Service.Fravaer;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Menu;
using Calmeria.Service.ShiftPlan;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.Service.Ansatt
{
	public partial class EmployeeService : AbstractService
	{
		/// <summary>
		/// These collaborators come from the constructor, so they can be replaced with other
		/// instances; the parameterless constructor creates a default instance of each.
		/// </summary>
		private readonly EmployeeSqlDb _db;
		private readonly EmployeeNotificationSqlDb _notifDb;
		private readonly SikkerhetService _sikkerhetService;
		private readonly ShiftPlanService _shiftPlanService;
		private readonly GrunndataService _grunndataService;
		private readonly RegistreringService _registreringService;
		private readonly BrukerService _brukerService;
		private readonly AnsattService _ansattService;
		private readonly SickLeaveService _sickLeaveService;
		private readonly EmployeeChildrenService _employeeChildrenService;
		private readonly EmployeeHistoryService _employeeHistoryService;
		private readonly AMLService _amlService;
		private readonly FravaersPlanService _fravaersPlanService;
		private readonly ConfigurationDBService _configurationDbService;
		private readonly AbsenceWarningService _absenceWarningService;
		private readonly MenuService _menuService;

		/// <summary>
		/// Unlike the fields above, these are created by field initializers for every instance and
		/// cannot be supplied through a constructor.
		/// </summary>
		private readonly OppsettService _oppsettService = new OppsettService();
		private readonly AssignmentsService _assignmentsService = new AssignmentsService();
		private readonly FravaerService _absenceService = new FravaerService();
		private readonly VacationTransferRequestSqlDb _vacationTransferRequestSqlDb = new VacationTransferRequestSqlDb();
		private readonly AmlViolationsHandlingService _amlViolationsHandlingService = new AmlViolationsHandlingService();
		private readonly ResultatKorreksjonsService _resultatKorreksjonsService = new ResultatKorreksjonsService();

		public EmployeeService()
			: this(new EmployeeSqlDb(), new EmployeeNotificationSqlDb(), new ShiftPlanService(), new GrunndataService(), new RegistreringService()
				, new BrukerService(), new SikkerhetService(), new AnsattService(), new SickLeaveService(), new EmployeeChildrenService(),
				new EmployeeHistoryService(), new AMLService(), new FravaersPlanService(), new ConfigurationDBService(), new AbsenceWarningService(), new MenuService())
		{
		}

		public EmployeeService(EmployeeSqlDb db, EmployeeNotificationSqlDb notifDb, ShiftPlanService shiftPlanService, GrunndataService grunndataService, RegistreringService registreringService,
			BrukerService brukerService, SikkerhetService sikkerhetService, AnsattService ansattService, SickLeaveService sickleaveService, EmployeeChildrenService employeeChildrenService,
			EmployeeHistoryService employeeHistoryService, AMLService amlService, FravaersPlanService fravaersPlanService, 
			ConfigurationDBService configurationDbService, AbsenceWarningService absenceWarningService, MenuService menuService)
		{
			_db = db;
			_notifDb = notifDb;
			_shiftPlanService = shiftPlanService;
			_grunndataService = grunndataService;
			_registreringService = registreringService;
			_brukerService = brukerService;
			_sikkerhetService = sikkerhetService;
			_ansattService = ansattService;
			_sickLeaveService = sickleaveService;
			_employeeChildrenService = employeeChildrenService;
			_employeeHistoryService = employeeHistoryService;
			_amlService = amlService;
			_fravaersPlanService = fravaersPlanService;
			_configurationDbService = configurationDbService;
			_absenceWarningService = absenceWarningService;
			_menuService = menuService;
		}

		public IEnumerable<EmployeeMini> ListEmployeeMiniCargos(IEnumerable<int> employeeIds)
		{
			return this.ListEmployeeMiniCargos(employeeIds, null);
		}

		internal IEnumerable<EmployeeMini> ListEmployeeMiniCargos(IEnumerable<int> employeeIds, ITransactionHelper transaction)
		{
			// The ids are materialized once so the sequence is enumerated a single time for the
			// emptiness check, the trace and the query.
			var employeeIdArray = employeeIds.ToArray();
			Log.TraceEntry(employeeIdArray, transaction);
			var employees = Enumerable.Empty<EmployeeMini>();

			// An empty id list skips the database and returns an empty sequence.
			if (employeeIdArray.Any())
			{
				// TransactionWrapper runs the query on the caller's transaction when one is given.
				DataHelper.TransactionWrapper(transaction, t =>
				{
					employees = _db.ListEmployeeMiniCargos(employeeIdArray, t);
				});
			}

			Log.TraceExit(employees);
			return employees;
		}

		public bool CheckIfStaffingLicenseHasAvailableSlot(int? employeeId)
		{
			return CheckIfStaffingLicenseHasAvailableSlot(employeeId, null);
		}

		internal bool CheckIfStaffingLicenseHasAvailableSlot(int? employeeId, ITransactionHelper transaction)
		{
			Log.TraceEntry(employeeId, transaction);
			var useTransaction = DataHelper.GetTransactionObject(transaction);

			try
			{
				bool employeeHasStaffingSlot;
				var employeeHasStaffingSlotAssigned = false;
				// When employeeId has a value, the query is filtered to that employee. When it is
				// null, the unfiltered result is fetched but not consulted below.
				var staffingEmployees = GetEmployeePositionsWithStaffingSetups(useTransaction, null, employeeId);

				// An employee who already holds a staffing position counts as having a slot, even
				// if the licence is full.
				if (employeeId != null)
				{
					employeeHasStaffingSlotAssigned = staffingEmployees.Any(x => x.EmployeeId == employeeId);
				}

				if (!employeeHasStaffingSlotAssigned)
				{
					// Otherwise a slot is available only if at least one licence slot is free; for
					// example, 10 licensed slots minus 10 positions gives 0 and returns false.
					employeeHasStaffingSlot = GetStaffingFreeSlots(useTransaction) > 0;
				}
				else
				{
					employeeHasStaffingSlot = true;
				}

				Log.TraceExit(employeeHasStaffingSlot);
				return employeeHasStaffingSlot;
			}
			catch (Exception ex)
			{
				Log.TraceCatch("Failure checking staffing license for a free slot", ex);
				if (transaction == null)
					useTransaction.Abort();
				throw;
			}
			finally
			{
				if (transaction == null)
					useTransaction.FinalizeTransaction();
			}
		}

		public string GetEmployeePassword(int employeeId)
		{
			return GetEmployeePassword(employeeId, null);
		}

		internal string GetEmployeePassword(int employeeId, ITransactionHelper transaction)
		{
			Log.TraceEntry(employeeId, transaction);
			var useTransaction = DataHelper.GetTransactionObject(transaction);

			try
			{
				var password = _db.GetEmployeePassword(employeeId, useTransaction);
				Log.TraceExit();
				return password;
			}
			catch(Exception ex)
			{
				Log.TraceCatch(ex);
				if (transaction == null) useTransaction.Abort();
				throw;
			}
			finally 
			{
				if (transaction == null)
					useTransaction.FinalizeTransaction();
			}
		}

		public int GetStaffingFreeSlots()
		{
			return GetStaffingFreeSlots(null);
		}

		internal int GetStaffingFreeSlots(ITransactionHelper transaction)
		{
			Log.TraceEntry(transaction);
			var useTransaction = DataHelper.GetTransactionObject(transaction);

			try
			{
				var license = _sikkerhetService.HentLisens(useTransaction);

				// Without the staffing licence feature there are no slots, whatever
				// NumberEmployeeStaffing holds.
				if (!license.Staffing)
				{
					Log.TraceExit(0);
					return 0;
				}

				var staffingEmployees = GetEmployeePositionsWithStaffingSetups(useTransaction);
				// Counts position rows, not distinct employees, so an employee with two staffing
				// positions uses two slots. For example, 10 licensed minus 7 positions gives 3.
				// The result is negative when there are more positions than licensed slots.
				var freeSlots = license.NumberEmployeeStaffing - staffingEmployees.Count;
				
				Log.TraceExit(freeSlots);
				return freeSlots;
			}
			catch (Exception ex)
			{
				Log.TraceCatch("Failure counting staffing licenses free slots", ex);
				if (transaction == null)
					useTransaction.Abort();
				throw;
			}
			finally
			{
				if (transaction == null)
					useTransaction.FinalizeTransaction();
			}
		}

		public IdOgStrengListe ListEmployeeManagerCandidates(int employeeId)
		{
			return ListEmployeeManagerCandidates(employeeId, null);
		}

		internal IdOgStrengListe ListEmployeeManagerCandidates(int employeeId, ITransactionHelper transaction)
		{
			Log.TraceEntry(employeeId, transaction);
			var useTransaction = DataHelper.GetTransactionObject(transaction);
			var response = new IdOgStrengListe();

			try
			{
				var dal = new EmployeeSqlDb();
				// Loads every employee's id and name. The loop copies all of them except the
				// employee being edited, so nobody can be offered as their own manager. An id that
				// is not in the list leaves the full list unchanged.
				var dto = dal.ListAllEmployeesIdsAndNames(useTransaction);

				foreach (var kvp in dto)
				{
					if (kvp.Key == employeeId)
						continue;

					response.Add(kvp.Key, kvp.Value);
				}
			}
			catch (Exception ex)
			{
				Log.TraceCatch(ex);
				if (transaction == null) 
					useTransaction.Abort();
				Log.TraceCatch(ex);
				throw;
			}
			finally 
			{
				if (transaction == null)
					useTransaction.FinalizeTransaction();
			}
			Log.TraceExit(response);
			return response;
		}

		public EmployeeCargo GetEmployeeManager(long positionId)
		{
			return GetEmployeeManager(positionId, null);
		}

		internal EmployeeCargo GetEmployeeManager(long positionId, ITransactionHelper transaction, EmployeeCargo employeeCargo = null)
		{
			Log.TraceEntry(positionId, transaction, employeeCargo);
			var useTransaction = DataHelper.GetTransactionObject(transaction);
			EmployeeCargo manager;
			try
			{
				// A caller that already holds the employee can pass it in to avoid reloading it by
				// position id.
				if (employeeCargo == null)
				{
					employeeCargo = GetEmployeeByPositionId(positionId, useTransaction);
				}
				var position = employeeCargo.GetPositionByPositionId(positionId);

				// A manager set on the position takes precedence over the department manager.
				if (position.ManagerEmployeeId > 0)
				{
					// When the manager is the employee, the loaded cargo is reused instead of
					// fetched again.
					manager = position.ManagerEmployeeId == employeeCargo.EmployeeId ? employeeCargo : GetEmployee(position.ManagerEmployeeId, useTransaction);
				}
				else
				{
					var enhetService = new EnhetService();
					// Falls back to the manager of the position's department. The employee itself
					// is returned if it manages that department, and null when the department has
					// no manager (id 0 or less).
					var departmentManagerId = enhetService.HentAvdeling(position.DepartmentId, useTransaction).ManagerEmployeeId;

					if (departmentManagerId == employeeCargo.EmployeeId)
					{
						manager = employeeCargo;
					}
					else
					{
						manager = departmentManagerId > 0 ? GetEmployee(departmentManagerId, useTransaction) : null;
					}	
				}
			}
			catch (Exception ex)
			{
				Log.TraceCatch(ex);
				if (transaction == null) useTransaction.Abort();
				Log.TraceCatch(ex);
				throw;
			}
			finally
			{
				if (transaction == null)
					useTransaction.FinalizeTransaction();
			}
			Log.TraceExit(manager);
			return manager;
		}

		public bool CheckIfUpgradingEmployeeSetupToStaffingIsAllowed(int setupId)
		{
			return CheckIfUpgradingEmployeeSetupToStaffingIsAllowed(setupId, null);
		}

		internal bool CheckIfUpgradingEmployeeSetupToStaffingIsAllowed(int setupId, ITransactionHelper transaction)
		{
			Log.TraceEntry(setupId, transaction);
			var useTransaction = DataHelper.GetTransactionObject(transaction);

			try
			{
				var license = _sikkerhetService.HentLisens(useTransaction);
				// Both counts use distinct employee ids, so each employee counts once however many
				// staffing positions they hold.
				var staffingEmployees = GetEmployeePositionsWithStaffingSetups(useTransaction).DistinctBy(x => x.EmployeeId).Count();
				var checkEmployeeSetup = GetEmployeePositionsWithStaffingSetups(useTransaction, setupId).DistinctBy(x => x.EmployeeId).Count();
				// The comparison is strict. With 10 licensed slots and 6 current staffing
				// employees, a setup adding 3 employees is allowed (10 > 9), but a setup adding 4
				// is refused (10 > 10 is false).
				var checkEmployeeSetupToStaffingIsAllowed = license.NumberEmployeeStaffing > staffingEmployees + checkEmployeeSetup;

				Log.TraceExit(checkEmployeeSetupToStaffingIsAllowed);
				return checkEmployeeSetupToStaffingIsAllowed;
			}
			catch (Exception ex)
			{
				Log.TraceCatch($"Failure checking if upgrading setup with id {setupId} to staffing is allowed or not", ex);
				if (transaction == null) 
					useTransaction.Abort();
				throw;
			}
			finally
			{
				if (transaction == null)
					useTransaction.FinalizeTransaction();
			}
		}

		public List<EmployeePositionCargo> GetEmployeePositionsWithStaffingSetups()
		{
			return this.GetEmployeePositionsWithStaffingSetups(null);
		}

		public List<EmployeePositionCargo> GetEmployeePositionsWithStaffingSetups(int employeeId)
		{
			return this.GetEmployeePositionsWithStaffingSetups(null, null, employeeId);
		}

		public int GetTotalNumberOfStaffingEmployees(int? setupId = null)
		{
			// Counts distinct employees, optionally only those linked to the given setup, in
			// contrast to GetStaffingFreeSlots, which counts position rows.
			return this.GetEmployeePositionsWithStaffingSetups(null, setupId).DistinctBy(x => x.EmployeeId).Count();
		}

		public bool CheckIfEmployeeIdsUserIsStaffing(int employeeId)
		{
			// The database query is already filtered to this employee; the Any check confirms at
			// least one staffing position came back.
			return this.GetEmployeePositionsWithStaffingSetups(null, null, employeeId).Any(x => x.EmployeeId == employeeId);
		}

		public bool CheckIfPositionIdIsStaffing(long positionId)
		{
			// Loads every staffing position and scans it in memory for the given position id.
			return this.GetEmployeePositionsWithStaffingSetups().Any(x => x.PositionId == positionId);
		}

		/// <summary>
		/// setupId and employeeId are optional filters passed through to the database query; null
		/// means no filter on that column.
		/// </summary>
		internal List<EmployeePositionCargo> GetEmployeePositionsWithStaffingSetups(ITransactionHelper transaction, int? setupId = null, int? employeeId = null)
		{
			Log.TraceEntry(transaction, setupId, employeeId);
			var useTransaction = DataHelper.GetTransactionObject(transaction);

			try
			{
				var dtos = _db.GetEmployeePositionsWithStaffingSetups(useTransaction, setupId, employeeId);
				Log.TraceExit(dtos);
				return dtos;
			}
			catch (Exception ex)
			{
				Log.TraceCatch(ex);
				if (transaction == null) 
					useTransaction.Abort();
				Log.TraceCatch(ex);
				throw;
			}
			finally
			{
				if (transaction == null)
					useTransaction.FinalizeTransaction();
			}
		}

		public Dictionary<int, List<long>> ListAllManagersWithEmployees()
		{
			return ListAllManagersWithEmployees(null);
		}

		internal Dictionary<int, List<long>> ListAllManagersWithEmployees(ITransactionHelper transaction)
		{
			Log.TraceEntry(transaction);
			var useTransaction = DataHelper.GetTransactionObject(transaction);
			var enhetService = new EnhetService();
			var employeeService = new EmployeeService();
			// Maps a manager's employee id to the ids of the positions they manage, either
			// directly or through their department.
			var managersDictionary = new Dictionary<int, List<long>>();

			try
			{
				// Passing null as the position ids loads all positions.
				var employeePositions = employeeService.ListPositionsByPositionIdsOrAll(null, useTransaction);

				// Sjefs punktene
				foreach (var position in employeePositions)
				{
					if (position.ManagerEmployeeId > 0)
					{
						if (managersDictionary.Keys.Contains(position.ManagerEmployeeId))
						{
							managersDictionary[position.ManagerEmployeeId].Add(position.PositionId);
						}
						else
						{
							managersDictionary.Add(position.ManagerEmployeeId, new List<long>{ position.PositionId });
						}
					}
				}

				// Institutt sjef punkten
				var departments = enhetService.ListDepartment(useTransaction);
				foreach (var department in departments)
				{
					if (department.ManagerEmployeeId > 0)
					{
						// A department manager gets every position in that department, in addition
						// to any positions where they are the direct manager.
						var positionsOnDepartment = employeePositions.Where(x => x.DepartmentId == department.AvdelingNr)
							.Select(x => x.PositionId).ToList();

						if (managersDictionary.Keys.Contains(department.ManagerEmployeeId))
						{
							foreach (var pos in positionsOnDepartment)
							{
								// Only this merge path checks for duplicates, so a position
								// already listed for this manager at position level is not added
								// twice. For example, a manager with position 5 from the position
								// pass, in a department holding 5 and 6, ends up with [5, 6].
								if (!managersDictionary[department.ManagerEmployeeId].Contains(pos))
								{
									managersDictionary[department.ManagerEmployeeId].Add(pos);
								}
							}
						}
						else
						{
							managersDictionary.Add(department.ManagerEmployeeId, new List<long>(positionsOnDepartment));
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.TraceCatch(ex);
				if (transaction == null) 
					useTransaction.Abort();
				Log.TraceCatch(ex);
				throw;
			}
			finally
			{
				if (transaction == null)
					useTransaction.FinalizeTransaction();
			}
			Log.TraceExit(managersDictionary);
			return managersDictionary;
		}

		public int SaveEmployee(EmployeeCargo employee, string lastChangedBy)
		{
			// The lastChangedBy argument is not passed on; only the employee and a null
			// transaction are used.
			return SaveEmployee(employee, (ITransactionHelper)null);
		}

		internal int SaveEmployee(EmployeeCargo employee, ITransactionHelper transaction)
		{
			Log.TraceEntry(employee, transaction);

			// An unchanged employee returns its current id immediately, with no transaction, save
			// or audit entry.
			if (!employee.IsChanged)
				return employee.EmployeeId;

			var useTransaction = DataHelper.GetTransactionObject(transaction);
			// The change timestamp is set before saving, so it is written with the record and is
			// part of the audit comparison.
			employee.LastChangeDate = DateTime.Now;

			try
			{

				EmployeeCargo originalEmployeeCargo = null;


				if (employee.IsNew)
				{
					// For a new employee, the id is produced by the insert and written back onto
					// the cargo, so the audit entry and the return value use it.
					employee.EmployeeId = _db.NewEmployee(employee, useTransaction);
				}
				else
				{
					
					// The stored state is read before it is overwritten, so the audit comparison
					// can tell old values from new ones. First() throws if no employee with this
					// id exists.
					originalEmployeeCargo = _db.ListEmployeesByEmployeeId(new List<int> {employee.EmployeeId}, useTransaction).First();
					_db.SaveEmployee(employee, useTransaction);
				}

				// For an update this diffs the stored state against the new one. For a new
				// employee the original is null, and the options select the created event type
				// instead of the changed type.
				var employeeChange = originalEmployeeCargo.GetAuditChanges(employee, AuditObjectChangeOptions.ForNewOrUpdated(AuditEventType.EmployeeCreated, AuditEventType.EmployeeChanged));

				if (employeeChange.HasChanges)
				{
					if (!employeeChange.EventType.HasValue)
					{
						// A change without an event type throws inside the try block, so a
						// transaction owned by this method is aborted along with the employee
						// save.
						throw new ArgumentException("AuditEventType was unexpectedly null.");
					}

					var logEntry = AuditLogService.CreateAuditLogEntry(AuditIdentity.FromEmployee(employee.EmployeeId), employeeChange);
					var auditLogService = new AuditLogService();
					// The audit entry is written on the same transaction as the employee row, so
					// both are committed or abandoned together.
					auditLogService.SaveNewLogEntry(logEntry, useTransaction);
				}
			}
			catch (Exception ex)
			{
				Log.TraceCatch(ex);
				if (transaction == null) 
					useTransaction.Abort();
				throw;
			}
			finally
			{
				if (transaction == null)
					useTransaction.FinalizeTransaction();
			}

			Log.TraceExit(employee.EmployeeId);
			return employee.EmployeeId;
		}


		public bool DeleteResignedEmployeePasswords(int employeeId)
		{
			return DeleteResignedEmployeePasswords(employeeId, null);
		}

		internal bool DeleteResignedEmployeePasswords(int employeeId, ITransactionHelper transaction)
		{
			Log.TraceEntry(employeeId, transaction);

			try
			{
				var useTransaction = DataHelper.GetTransactionObject(transaction);
				var result = false;

				// Failures inside this inner block are logged and swallowed: an owned transaction
				// is aborted and the method returns false instead of throwing.
				try
				{
					// Security and password info is reset and access disabled first; then the
					// stored password is cleared on the same transaction.
					_sikkerhetService.ResetEmployeeListPasswordInfoAndDisableAccess(new List<int>() { employeeId }, useTransaction);
					SetPasswordToNullForEmployeeIDsInList(new List<int>() { employeeId }, useTransaction);
					result = true;
				}
				catch (Exception e)
				{
					Log.TraceCatch($"Exception caught while attempting to delete password data for employeeid {employeeId}", e);
					if (transaction == null) useTransaction.Abort();
				}
				finally
				{
					if (transaction == null)
						useTransaction.FinalizeTransaction();
				}

				Log.TraceExit(result);
				return result;
			}
			catch (Exception ex)
			{
				Log.TraceEntry($"Failure deleting resigned employees password data for employee {employeeId}", ex);
				throw;
			}
		}

		public void SetPasswordToNullForEmployeeIDsInList(List<int> employeeIdList)
		{
			SetPasswordToNullForEmployeeIDsInList(employeeIdList, null);
		}

		internal void SetPasswordToNullForEmployeeIDsInList(List<int> employeeIdList, ITransactionHelper transaction)
		{
			Log.TraceEntry(employeeIdList, transaction);
			var useTransaction = DataHelper.GetTransactionObject(transaction);

			try
			{
				// Every id in the list is handled by one database call on the shared transaction.
				_db.SetPasswordToNullForEmployeeIDsInList(employeeIdList, useTransaction);
			}
			catch (Exception ex)
			{
				Log.TraceCatch(ex);
				if (transaction == null) useTransaction.Abort();
				throw;
			}
			finally
			{
				if (transaction == null)
					useTransaction.FinalizeTransaction();
			}
			Log.TraceExit();
		}

		public void CleanupEmailAddressesForResignedEmployee(int employeeId)
		{
			CleanupEmailAddressesForResignedEmployee(employeeId, null);
		}

		internal void CleanupEmailAddressesForResignedEmployee(int employeeId, ITransactionHelper transaction)
		{
			Log.TraceEntry(employeeId, transaction);
			var useTransaction = DataHelper.GetTransactionObject(transaction);

			try
			{
				// Clears the email on the employee record and on the matching user account in one
				// transaction, so an owned transaction that fails leaves neither cleared.
				_db.SetEmailToNullForEmployeeId(employeeId, useTransaction);
				_brukerService.SetEpostAdresseToNullForEmployee(employeeId, useTransaction);
			}
			catch (Exception ex)
			{
				Log.TraceCatch($"Failed cleaning up email addresses for resigned employee={employeeId}", ex);
				if (transaction == null) useTransaction.Abort();
				throw;
			}
			finally
			{
				if (transaction == null)
					useTransaction.FinalizeTransaction();
			}
			Log.TraceExit();
		}

		public int GetEmployeeIdFromExternalEmployeeId(long externalEmployeeId)
		{
			return GetEmployeeIdFromExternalEmployeeId(externalEmployeeId, null);
		}

		internal int GetEmployeeIdFromExternalEmployeeId(long externalEmployeeId, ITransactionHelper transaction)
		{
			Log.TraceEntry(externalEmployeeId, transaction);
			var useTransaction = DataHelper.GetTransactionObject(transaction);
			int employeeId;

			try
			{
				// The result comes straight from the database layer; this method adds no not-found
				// handling.
				employeeId = _db.GetEmployeeIdFromExternalEmployeeId(externalEmployeeId, useTransaction);
			}
			catch (Exception ex)
			{
				Log.TraceCatch(ex);
				if (transaction == null) useTransaction.Abort();
				throw;
			}
			finally
			{
				if (transaction == null)
					useTransaction.FinalizeTransaction();
			}

			Log.TraceExit(employeeId);
			return employeeId;
		}

		public int GetEmployeeIdFromPositionId(long positionId)
		{
			return GetEmployeeIdFromPositionId(positionId, null);
		}

		internal int GetEmployeeIdFromPositionId(long positionId, ITransactionHelper transaction)
		{
			Log.TraceEntry(positionId, transaction);
			var useTransaction = DataHelper.GetTransactionObject(transaction);
			int employeeId;

			try
			{
				// Same pattern as the external-id lookup: the database layer alone decides what is
				// returned for an unknown position.
				employeeId = _db.GetEmployeeIdFromPositionId(positionId, useTransaction);
			}
			catch (Exception ex)
			{
				Log.TraceCatch(ex);
				if (transaction == null) useTransaction.Abort();
				throw;
			}
			finally
			{
				if (transaction == null)
					useTransaction.FinalizeTransaction();
			}

			Log.TraceExit(employeeId);
			return employeeId;
		}

		public long GetCurrentPositionIdFromExternalEmployeeId(long externalEmployeeId)
		{
			// Passes a null transaction, so the two-argument overload manages its own transaction.
			return GetCurrentPositionIdFromExternalEmployeeId(externalEmployeeId, null);
		}
	}
}
