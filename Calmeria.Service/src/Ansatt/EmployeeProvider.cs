/*
 * Looks up employees by position id through EmployeeService inside one fixed transaction. A
 * per-instance cache lets repeated lookups skip the service.
 */
using System.Collections.Generic;
using Calmeria.Cargo.Ansatt;
using SupportLibrary.Data;
using SupportLibrary.Logging;

namespace Calmeria.Service.Ansatt
{
	public class EmployeeProvider
	{
		private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(EmployeeProvider));
		private readonly ITransactionHelper _transaction;
		private readonly EmployeeService _service = new EmployeeService();
		private readonly Dictionary<long, EmployeeCargo> _cache = new Dictionary<long, EmployeeCargo>();

		public EmployeeProvider(ITransactionHelper transaction)
		{
			Log.TraceEntry(transaction);
			_transaction = transaction;
			Log.TraceExit();
		}

		public EmployeeCargo GetEmployeeByPositionId(long positionId)
		{
			Log.TraceEntry(positionId);
			if (!_cache.TryGetValue(positionId, out var employee))
			{
				employee = _service.GetEmployeeByPositionId(positionId, _transaction, false);
				// Caches the loaded employee under each of its position ids, so a later lookup for
				// any of that employee's positions returns the same object without another service
				// call.
				foreach (var position in employee.AllPositions)
				{
					_cache.Add(position.PositionId, employee);
				}
			}

			Log.TraceExit(employee);
			return employee;
		}
	}
}
