/*
 * Reads employee milestones (birthdays, work anniversaries, new hires and resignations) for a list
 * of employee ids within a window of days. Each kind has a public overload that passes a null
 * transaction and an internal [Log] overload that takes a caller's ITransactionHelper. The
 * internal overload hands that value to DataHelper.TransactionWrapper. It forwards the helper the
 * wrapper passes into its lambda to the matching EmployeeMilestonesSqlDb query and returns that
 * query's list unchanged.
 */
using System.Collections.Generic;
using Calmeria.Cargo.Enhet;
using Calmeria.DataAccess.Employee;
using SupportLibrary.Data;
using SupportLibrary.Logging;

namespace Calmeria.Service.Ansatt
{
	public class EmployeeMilestonesService
	{
		/// <summary>
		/// The single data source for all four queries; it is set once by a constructor and never
		/// replaced.
		/// </summary>
		private readonly EmployeeMilestonesSqlDb _milestonesDb;

		/// <summary>
		/// Builds its own EmployeeMilestonesSqlDb, while the other constructor lets callers supply
		/// one.
		/// </summary>
		public EmployeeMilestonesService() : this(new EmployeeMilestonesSqlDb())
		{
		}

		public EmployeeMilestonesService(EmployeeMilestonesSqlDb milestoneDb)
		{
			_milestonesDb = milestoneDb;
		}

		public List<BirthdayMilestoneCargo> GetEmployeeBirthdays(List<int> employeeIds, int withinDays = 30)
		{
			// Null means the caller brings no transaction of its own.
			return GetEmployeeBirthdays(employeeIds, withinDays, null);
		}

		[Log]
		internal List<BirthdayMilestoneCargo> GetEmployeeBirthdays(List<int> employeeIds, int withinDays, ITransactionHelper transaction)
		{
			return DataHelper.TransactionWrapper(transaction, t =>
			{
				var birthdays = _milestonesDb.GetEmployeeBirthdays(employeeIds, withinDays, t);
				return birthdays;
			});
		}

		/// <summary>
		/// Unlike the birthday, new-hire and resignation overloads, withinDays has no default here,
		/// so callers must always pass it.
		/// </summary>
		public List<WorkAnniversaryMilestoneCargo> GetEmployeeWorkAnniversaries(List<int> employeeIds, int withinDays)
		{
			return GetEmployeeWorkAnniversaries(employeeIds, withinDays, null);
		}

		[Log]
		internal List<WorkAnniversaryMilestoneCargo> GetEmployeeWorkAnniversaries(List<int> employeeIds, int withinDays, ITransactionHelper t)
		{
			return DataHelper.TransactionWrapper(t, a =>
			{
				var milestones = _milestonesDb.GetEmployeeWorkAnniversaries(employeeIds, withinDays, a);
				return milestones;
			});
		}

		public List<NewHireMilestoneCargo> GetNewHires(List<int> employeeIds, int withinDays = 30)
		{
			return GetNewHires(employeeIds, withinDays, null);
		}

		[Log]
		internal List<NewHireMilestoneCargo> GetNewHires(List<int> employeeIds, int withinDays, ITransactionHelper t)
		{
			return DataHelper.TransactionWrapper(t, a =>
			{
				var milestones = _milestonesDb.GetNewHires(employeeIds, withinDays, a);
				return milestones;
			});
		}

		public List<UserResignationMilestoneCargo> GetResignations(List<int> employeeIds, int withinDays = 30)
		{
			return GetResignations(employeeIds, withinDays, null);
		}

		[Log]
		internal List<UserResignationMilestoneCargo> GetResignations(List<int> employeeIds, int withinDays, ITransactionHelper transaction)
		{
			return DataHelper.TransactionWrapper(transaction, t =>
			{
				var milestones = _milestonesDb.GetResignations(employeeIds, withinDays, t);
				return milestones;
			});
		}
	}
}
