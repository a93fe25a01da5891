/*
 * Exposes five list queries. Each one reads rows of a single cargo type from a view named by the
 * caller, using the shared generic DynamicQuerySqlDb.ListDynamicResults. Every query has two
 * overloads. The public one passes a null transaction. The internal one takes an
 * ITransactionHelper, so other code in the assembly can run the same query inside a transaction it
 * already holds. The internal overload gives its transaction to DataHelper.TransactionWrapper,
 * which calls back with a transaction t. The lambda stores the query result in a captured local,
 * and the method returns that local afterwards.
 */
using Calmeria.Cargo.DynamicQuery;
using Calmeria.DataAccess.DynamicQuery;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using System.Collections.Generic;
using System.Dynamic;
using System.Runtime.CompilerServices;

namespace Calmeria.Service.DynamicQuery
{
	[Log]
	public class DynamicQueryService : AbstractService
	{
		/// <summary>
		/// Public entry point that passes null as the transaction, which leaves the choice of
		/// transaction to DataHelper.TransactionWrapper.
		/// </summary>
		public IEnumerable<DynamicWeaCargo> ListWeaResultDynamic(DynamicWeaResultFilters queryFilter, string flexibleQueryWeaView)
		{
			return ListWeaResultDynamic(queryFilter, flexibleQueryWeaView, null);
		}


		/// <summary>
		/// AggressiveInlining is only a hint to the JIT, so results are the same whether or not the
		/// call gets inlined.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal IEnumerable<DynamicWeaCargo> ListWeaResultDynamic(DynamicWeaResultFilters queryFilter, string flexibleQueryWeaView, ITransactionHelper transaction)
		{
			// Starts as null and is set only inside the callback, so this method returns null if
			// the wrapper never invokes it.
			IEnumerable<DynamicWeaCargo> weaResultList = null;

			DataHelper.TransactionWrapper(transaction, t =>
			{
				// Queries with t, the transaction the wrapper passes in, not the transaction
				// parameter; the filter and cargo type arguments select the generic instance.
				weaResultList = DynamicQuerySqlDb.ListDynamicResults<DynamicWeaResultFilters, DynamicWeaCargo>(queryFilter, flexibleQueryWeaView, t);
			});

			return weaResultList;
		}


		/// <summary>
		/// Follows the same pattern as the WEA query, passing the filters and view name through
		/// unchanged with a null transaction.
		/// </summary>
		public IEnumerable<DynamicDagligResultatCargo> ListDagligResultatDynamic(DynamicDailyResultFilters filters, string dagligResultatViewName)
		{
			return ListDagligResultatDynamic(filters, dagligResultatViewName, null);
		}


		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal IEnumerable<DynamicDagligResultatCargo> ListDagligResultatDynamic(DynamicDailyResultFilters filters, string dagligResultatViewName, ITransactionHelper transaction)
		{
			IEnumerable<DynamicDagligResultatCargo> dagligResultatList = null;

			DataHelper.TransactionWrapper(transaction, t =>
			{
				dagligResultatList = DynamicQuerySqlDb.ListDynamicResults<DynamicDailyResultFilters, DynamicDagligResultatCargo>(filters, dagligResultatViewName, t);
			});

			return dagligResultatList;
		}


		/// <summary>
		/// Job rows use the same null-transaction overload pattern.
		/// </summary>
		public IEnumerable<DynamicJobCargo> ListJobsDynamic(DynamicJobFilters filters, string jobViewName)
		{
			return ListJobsDynamic(filters, jobViewName, null);
		}


		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal IEnumerable<DynamicJobCargo> ListJobsDynamic(DynamicJobFilters filters, string jobViewName, ITransactionHelper transaction)
		{
			IEnumerable<DynamicJobCargo> jobList = null;

			DataHelper.TransactionWrapper(transaction, t =>
			{
				jobList = DynamicQuerySqlDb.ListDynamicResults<DynamicJobFilters, DynamicJobCargo>(filters, jobViewName, t);
			});

			return jobList;
		}


		/// <summary>
		/// Employee rows use the same null-transaction overload pattern.
		/// </summary>
		public IEnumerable<DynamicEmployeeCargo> ListEmployeesDynamic(DynamicEmployeeFilters filters, string employeeViewName)
		{
			return ListEmployeesDynamic(filters, employeeViewName, null);
		}


		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal IEnumerable<DynamicEmployeeCargo> ListEmployeesDynamic(DynamicEmployeeFilters filters, string employeeViewName, ITransactionHelper transaction)
		{
			IEnumerable<DynamicEmployeeCargo> employeeList = null;

			DataHelper.TransactionWrapper(transaction, t =>
			{
				employeeList = DynamicQuerySqlDb.ListDynamicResults<DynamicEmployeeFilters, DynamicEmployeeCargo>(filters, employeeViewName, t);
			});

			return employeeList;
		}


		/// <summary>
		/// Registration rows use the same null-transaction overload pattern.
		/// </summary>
		public IEnumerable<DynamicRegistrationCargo> ListRegistrationsDynamic(DynamicRegistrationFilters filters, string registrationViewName)
		{
			return ListRegistrationsDynamic(filters, registrationViewName, null);
		}


		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal IEnumerable<DynamicRegistrationCargo> ListRegistrationsDynamic(DynamicRegistrationFilters filters, string registrationViewName, ITransactionHelper transaction)
		{
			IEnumerable<DynamicRegistrationCargo> registrationList = null;

			DataHelper.TransactionWrapper(transaction, t =>
			{
				registrationList = DynamicQuerySqlDb.ListDynamicResults<DynamicRegistrationFilters, DynamicRegistrationCargo>(filters, registrationViewName, t);
			});

			// Returns the sequence from ListDynamicResults as is; nothing here copies or
			// enumerates it.
			return registrationList;
		}
	}
}
