/*
 * Service layer for scheduled programs, per-server scheduler status rows and the scheduler log,
 * passing each operation on to ProgramSchedulerSqlDB. Most public methods pass a null transaction
 * to an internal overload of the same name. That overload calls GetTransactionObject and runs the
 * data call. Only when it was given no transaction does it abort on an exception and finalize in
 * finally, so a caller that passes its own transaction keeps control of how it ends. The catch
 * blocks rethrow after trace logging. GetProgramsForServerToRun loads one server's programs and
 * GetProgramsToRun keeps those that are due and have a known program name, while
 * SetLastProgramRunTime runs its read and update inside TransactionWrapper.
 */
using SupportLibrary.Logging;
using System;
using System.Collections.Generic;
using SupportLibrary.Data;
using Calmeria.Cargo.Felles;
using System.Linq;
using Calmeria.Cargo.DataCollection;
using Calmeria.Cargo.WintidScheduler;
using Calmeria.DataAccess.WintidScheduler;
using SupportLibrary.Exceptions;


namespace Calmeria.Service.WintidScheduler
{
	public class WintidSchedulerService : AbstractService
	{
		/// <summary>
		/// Data-access object behind the data calls here; UpdateSchedulerStatus and
		/// GetProgramsForServerToRun instead go through a fresh WintidSchedulerService and that
		/// instance's own object.
		/// </summary>
		private readonly ProgramSchedulerSqlDB _programSchedulerSqlDb;
		private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(WintidSchedulerService));

		public WintidSchedulerService()
		{
			Log.TraceEntry();
			Log.TraceExit();
			_programSchedulerSqlDb = new ProgramSchedulerSqlDB();
		}

		#region ProgramCargo

		public ProgramCargo GetProgramCargo(int programNumber)
		{
			return GetProgramCargo(programNumber, null);
		}
		internal ProgramCargo GetProgramCargo(int programNumber, ITransactionHelper transaction)
		{
			Log.TraceEntry(programNumber, transaction);

			// The data call always uses transactionObject, but whether it is aborted or finalized
			// here depends only on whether the caller passed a transaction.
			var transactionObject = transaction.GetTransactionObject();
			ProgramCargo retVal;
			try
			{
				retVal = _programSchedulerSqlDb.GetProgramCargo(programNumber, transactionObject);
				// A missing row becomes DataNotFoundException, which the catch below logs and
				// rethrows, so with an owned transaction an unknown number also aborts before
				// finalizing; callers never get null back from this method.
				if (retVal == null)
				{
					throw new DataNotFoundException("Could not find program in database. Getting program with number = " + programNumber + " failed");
				}
			}
			catch (Exception ex)
			{
				Log.TraceCatch(ex);

				if (transaction == null)
				{
					// Only a transaction obtained here is aborted; a transaction passed in is left
					// for the caller to abort or complete.
					transactionObject.Abort();
				}

				throw;
			}
			finally
			{
				if (transaction == null)
				{
					// Runs on success and on failure alike, so an owned transaction is finalized
					// after Abort as well.
					transactionObject.FinalizeTransaction();
				}
			}

			Log.TraceExit(retVal);
			return retVal;
		}

		public void SaveProgramCargo(ProgramCargo programCargo)
		{
			SaveProgramCargo(programCargo, null);
		}
		internal void SaveProgramCargo(ProgramCargo programCargo, ITransactionHelper transaction)
		{
			Log.TraceEntry(programCargo, transaction);

			var transactionObject = transaction.GetTransactionObject();
			try
			{
				// The IsNew flag alone picks insert or update; no lookup here checks whether the
				// program number already exists.
				if (programCargo.IsNew)
				{
					_programSchedulerSqlDb.SaveNewProgramCargo(programCargo, transactionObject);
				}
				else
				{
					_programSchedulerSqlDb.UpdateProgamCargo(programCargo, transactionObject);
				}
			}
			catch (Exception ex)
			{
				Log.TraceCatch(ex);

				if (transaction == null)
				{
					transactionObject.Abort();
				}

				throw;
			}
			finally
			{
				if (transaction == null)
				{
					transactionObject.FinalizeTransaction();
				}
			}

			Log.TraceExit();
		}

		public void DeleteProgramCargo(int programnumber)
		{
			DeleteProgramCargo(programnumber, null);
		}
		internal void DeleteProgramCargo(int programNumber, ITransactionHelper transaction)
		{
			Log.TraceEntry(programNumber, transaction);

			var transactionObject = transaction.GetTransactionObject();
			try
			{
				_programSchedulerSqlDb.DeleteProgramCargo(programNumber, transactionObject);
			}
			catch (Exception ex)
			{
				Log.TraceCatch(ex);

				if (transaction == null)
				{
					transactionObject.Abort();
				}

				throw;
			}
			finally
			{
				if (transaction == null)
				{
					transactionObject.FinalizeTransaction();
				}
			}

			Log.TraceExit();
		}

		/// <summary>
		/// Returns programs for every server; ListAllProgramCargoesByServer narrows the same read
		/// to one server name.
		/// </summary>
		public GeneriskIdOgCargoListe<int, ProgramCargo> ListAllProgramCargoes()
		{
			return ListAllProgramCargoes(null);
		}
		internal GeneriskIdOgCargoListe<int, ProgramCargo> ListAllProgramCargoes(ITransactionHelper transaction)
		{
			Log.TraceEntry(transaction);

			var transactionObject = transaction.GetTransactionObject();
			GeneriskIdOgCargoListe<int, ProgramCargo> retVal;
			try
			{
				retVal = _programSchedulerSqlDb.ListAllProgramCargoes(transactionObject);
			}
			catch (Exception ex)
			{
				Log.TraceCatch(ex);

				if (transaction == null)
				{
					transactionObject.Abort();
				}

				Log.TraceCatch(ex);

				throw;
			}
			finally
			{
				if (transaction == null)
				{
					transactionObject.FinalizeTransaction();
				}
			}

			Log.TraceExit();

			return retVal;
		}

		public GeneriskIdOgCargoListe<int, ProgramCargo> ListAllProgramCargoesByServer(string serverName)
		{
			return ListAllProgramCargoesByServer(serverName, null);
		}
		internal GeneriskIdOgCargoListe<int, ProgramCargo> ListAllProgramCargoesByServer(string serverName, ITransactionHelper transaction)
		{
			Log.TraceEntry(serverName, transaction);

			var transactionObject = transaction.GetTransactionObject();
			GeneriskIdOgCargoListe<int, ProgramCargo> retVal;
			try
			{
				// GetProgramsForServerToRun reaches this through a nested service instance and
				// hands it its own transaction object, so the read shares that transaction and
				// this method leaves abort and finalize to the caller.
				retVal = _programSchedulerSqlDb.ListAllProgramCargoesByServer(serverName, transactionObject);
			}
			catch (Exception ex)
			{
				Log.TraceCatch(ex);

				if (transaction == null)
				{
					transactionObject.Abort();
				}

				Log.TraceCatch(ex);

				throw;
			}
			finally
			{
				if (transaction == null)
				{
					transactionObject.FinalizeTransaction();
				}
			}

			Log.TraceExit();

			return retVal;
		}

		public int GetNextProgramNumber()
		{
			return GetNextProgramNumber(null);
		}
		internal int GetNextProgramNumber(ITransactionHelper transaction)
		{
			Log.TraceEntry(transaction);

			var transactionObject = transaction.GetTransactionObject();
			int retVal;
			try
			{
				retVal = _programSchedulerSqlDb.GetNextProgramNumber(transactionObject);
			}
			catch (Exception ex)
			{
				Log.TraceCatch(ex);

				if (transaction == null)
				{
					transactionObject.Abort();
				}

				Log.TraceCatch(ex);

				throw;
			}
			finally
			{
				if (transaction == null)
				{
					transactionObject.FinalizeTransaction();
				}
			}

			Log.TraceExit();
			// Returns one more than the data layer's value, e.g. 41 from the data layer gives 42;
			// the number is only computed here, nothing is saved.
			return retVal + 1;
		}

		#endregion

		#region WintidSchedulerStatusCargo

		public GeneriskIdOgCargoListeV2<string, WintidSchedulerStatusCargo> ListWintidSchedulerStatus()
		{
			return ListWintidSchedulerStatus(null);
		}
		internal GeneriskIdOgCargoListeV2<string, WintidSchedulerStatusCargo> ListWintidSchedulerStatus(ITransactionHelper transaction)
		{
			Log.TraceEntry(transaction);

			var transactionObject = transaction.GetTransactionObject();
			GeneriskIdOgCargoListeV2<string, WintidSchedulerStatusCargo> retVal;
			try
			{
				retVal = _programSchedulerSqlDb.ListWintidSchedulerStatus(transactionObject);
			}
			catch (Exception ex)
			{
				Log.TraceCatch(ex);

				if (transaction == null)
				{
					transactionObject.Abort();
				}

				throw;
			}
			finally
			{
				if (transaction == null)
				{
					transactionObject.FinalizeTransaction();
				}
			}

			Log.TraceExit();

			return retVal;
		}

		public void UpdateWintidSchedulerStatus(ServiceStatusEnum status, string serverName)
		{
			UpdateWintidSchedulerStatus(status, serverName, null);
		}
		internal void UpdateWintidSchedulerStatus(ServiceStatusEnum status, string serverName, ITransactionHelper transaction)
		{
			Log.TraceEntry(status, serverName, transaction);

			var transactionObject = transaction.GetTransactionObject();
			try
			{
				// Argument order is status then server name; UpdateSchedulerStatus takes server
				// name then status and swaps them when it forwards here.
				_programSchedulerSqlDb.UpdateWintidSchedulerStatus(status, serverName, transactionObject);
			}
			catch (Exception ex)
			{
				Log.TraceCatch(ex);

				if (transaction == null)
				{
					transactionObject.Abort();
				}

				throw;
			}
			finally
			{
				if (transaction == null)
				{
					transactionObject.FinalizeTransaction();
				}
			}

			Log.TraceExit();
		}

		public void SaveWintidSchedulerStatus(WintidSchedulerStatusCargo wintidSchedulerStatusCargo)
		{
			SaveWintidSchedulerStatus(wintidSchedulerStatusCargo, null);
		}
		internal void SaveWintidSchedulerStatus(WintidSchedulerStatusCargo wintidSchedulerStatusCargo, ITransactionHelper transaction)
		{
			Log.TraceEntry(wintidSchedulerStatusCargo, transaction);

			var transactionObject = transaction.GetTransactionObject();
			try
			{
				// Always inserts through SaveNewWintidSchedulerStatus; unlike SaveProgramCargo
				// there is no IsNew branch choosing an update.
				_programSchedulerSqlDb.SaveNewWintidSchedulerStatus(wintidSchedulerStatusCargo, transactionObject);
			}
			catch (Exception ex)
			{
				Log.TraceCatch(ex);

				if (transaction == null)
				{
					transactionObject.Abort();
				}

				throw;
			}
			finally
			{
				if (transaction == null)
				{
					transactionObject.FinalizeTransaction();
				}

			}
			Log.TraceExit();
		}

		public void DeleteWintidSchedulerStatus()
		{
			DeleteWintidSchedulerStatus(null);
		}
		internal void DeleteWintidSchedulerStatus(ITransactionHelper transaction)
		{
			Log.TraceEntry(transaction);

			var transactionObject = transaction.GetTransactionObject();
			try
			{
				// Takes no server name, unlike DeleteWintidSchedulerStatusByName, which passes one
				// on to the data layer.
				_programSchedulerSqlDb.DeleteWintidSchedulerStatus(transactionObject);
			}
			catch (Exception ex)
			{
				Log.TraceCatch(ex);

				if (transaction == null)
				{
					transactionObject.Abort();
				}

				throw;
			}
			finally
			{
				if (transaction == null)
				{
					transactionObject.FinalizeTransaction();
				}
			}

			Log.TraceExit();
		}

		public void DeleteWintidSchedulerStatusByName(string serverName)
		{
			DeleteWintidSchedulerStatusByName(serverName, null);
		}
		internal void DeleteWintidSchedulerStatusByName(string serverName, ITransactionHelper transaction)
		{
			Log.TraceEntry(serverName, transaction);

			var transactionObject = transaction.GetTransactionObject();
			try
			{
				_programSchedulerSqlDb.DeleteWintidSchedulerStatusByName(serverName, transactionObject);
			}
			catch (Exception ex)
			{
				Log.TraceCatch(ex);

				if (transaction == null)
				{
					transactionObject.Abort();
				}
				throw;
			}
			finally
			{
				if (transaction == null)
				{
					transactionObject.FinalizeTransaction();
				}
			}

			Log.TraceExit();
		}

		#endregion

		#region WintidSchedulerLogCargo

		public List<WintidSchedulerLogCargo> ListWintidSchedulerLogs(string serverName)
		{
			return ListWintidSchedulerLogs(serverName, null);
		}
		internal List<WintidSchedulerLogCargo> ListWintidSchedulerLogs(string serverName, ITransactionHelper transaction)
		{
			Log.TraceEntry(serverName, transaction);

			var transactionObject = transaction.GetTransactionObject();
			List<WintidSchedulerLogCargo> retVal;
			try
			{
				// The data-layer method carries the name ListWinttidSchedulerLogs; the server name
				// is passed through unchanged.
				retVal = _programSchedulerSqlDb.ListWinttidSchedulerLogs(serverName,
																		 transactionObject);
			}
			catch (Exception ex)
			{
				Log.TraceCatch(ex);

				if (transaction == null)
				{
					transactionObject.Abort();
				}

				Log.TraceCatch(ex);

				throw;
			}
			finally
			{
				if (transaction == null)
				{
					transactionObject.FinalizeTransaction();
				}
			}

			Log.TraceExit();
			return retVal;
		}

		#endregion

		#region SchedulerService

		public void UpdateSchedulerStatus(string serverName, ServiceStatusEnum status)
		{
			UpdateSchedulerStatus(serverName, status, null);
		}
		internal void UpdateSchedulerStatus(string serverName, ServiceStatusEnum status, ITransactionHelper transaction)
		{
			Log.TraceEntry(transaction);

			var transactionObject = transaction.GetTransactionObject();
			// A second service instance receives transactionObject; because that call gets a
			// transaction, it neither aborts nor finalizes, leaving both to this method when this
			// method owns the transaction.
			var wintidService = new WintidSchedulerService();
			try
			{
				wintidService.UpdateWintidSchedulerStatus(status, serverName, transactionObject);
			}
			catch (Exception ex)
			{
				Log.TraceCatch(ex);

				if (transaction == null)
				{
					transactionObject.Abort();
				}
				throw;
			}
			finally
			{
				if (transaction == null)
				{
					transactionObject.FinalizeTransaction();
				}
			}
			Log.TraceExit();
		}


		#endregion

		public List<ProgramCargo> GetProgramsForServerToRun(string serverName, DateTime runTime)
		{
			return GetProgramsForServerToRun(serverName, runTime, null);
		}
		internal List<ProgramCargo> GetProgramsForServerToRun(string serverName, DateTime runTime, ITransactionHelper transaction)
		{
			Log.TraceEntry(serverName, transaction);

			var transactionObject = transaction.GetTransactionObject();
			var wintidService = new WintidSchedulerService();
			List<ProgramCargo> list;
			try
			{
				// The read and the filtering sit in the same try, so an exception from
				// GetProgramsToRun also aborts an owned transaction and is rethrown to the caller.
				var programcargoes = wintidService.ListAllProgramCargoesByServer(serverName, transactionObject);
				list = GetProgramsToRun(serverName, runTime, programcargoes);
			}
			catch (Exception ex)
			{
				Log.TraceCatch(ex);

				if (transaction == null)
				{
					transactionObject.Abort();
				}

				throw;
			}
			finally
			{
				if (transaction == null)
				{
					transactionObject.FinalizeTransaction();
				}
			}

			Log.TraceExit(runTime);
			return list;
		}

		/// <summary>
		/// Filters in memory and touches no database, so it can be given any list and any time,
		/// such as a list read earlier.
		/// </summary>
		public List<ProgramCargo> GetProgramsToRun(string serverName, DateTime runTime, GeneriskIdOgCargoListe<int, ProgramCargo> programCargoes)
		{
			var programList = new List<ProgramCargo>();
			foreach (var programCargo in programCargoes)
			{
				// A program is due when its next run date computed from runTime is at or before
				// runTime: with runTime 10:00, a next run of 09:55 qualifies and 10:05 does not.
				// PcName and serverName are compared after upper-casing both, so "srv1" matches
				// "SRV1".
				if (programCargo.CalculateNextRunDate(runTime) <= runTime && programCargo.PcName.ToUpper() == serverName.ToUpper())
				{
					// A due program is returned only if its ProgramName matches a value in
					// ProgramAndParameterCargoList; otherwise it is skipped and a warning naming
					// the program and its number is logged on each check that finds it due.
					if (ProgramCargo.ProgramAndParameterCargoList().Values.Any(x => x.ProgramName == programCargo.ProgramName))
					{
						programList.Add(programCargo);
					}
					else
					{
						Log.Warn(String.Format("Unknown Program Name ({0}), this program will not be run. Prog_nr: {1} ",
													programCargo.ProgramName, programCargo.ProgramNumber));
					}
				}

			}

			return programList;
		}

		#region LogCargo

		public void SaveLogEntry(WintidSchedulerLogCargo logCargo)
		{
			SaveLogEntry(logCargo, null);
		}
		internal void SaveLogEntry(WintidSchedulerLogCargo logCargo, ITransactionHelper transaction)
		{
			Log.TraceEntry(logCargo, transaction);

			var transactionObject = transaction.GetTransactionObject();
			try
			{
				// Adds one log row through InsertEntryInLog; with an owned transaction a failed
				// insert is aborted and the exception still reaches the caller.
				_programSchedulerSqlDb.InsertEntryInLog(logCargo, transactionObject);
			}
			catch (Exception ex)
			{
				Log.TraceCatch(ex);

				if (transaction == null)
				{
					transactionObject.Abort();
				}

				throw;
			}
			finally
			{
				if (transaction == null)
				{
					transactionObject.FinalizeTransaction();
				}
			}

			Log.TraceExit();
		}

		#endregion

		#region SchedulerStatus

		public void UpdateCalculationLastCompletedOnService(string serverName, DateTime calculationLastCompleted)
		{
			UpdateCalculationLastCompletedOnService(serverName, calculationLastCompleted, null);
		}
		internal void UpdateCalculationLastCompletedOnService(string serverName, DateTime calculationLastCompleted, ITransactionHelper transaction)
		{
			Log.TraceEntry(serverName, calculationLastCompleted, transaction);

			var transactionObject = transaction.GetTransactionObject();
			try
			{
				// Stores the completion time exactly as the caller supplies it; nothing here reads
				// the clock.
				_programSchedulerSqlDb.UpdateCalculationLastCompletedOnservice(serverName, calculationLastCompleted,
				                                                            transactionObject);
			}
			catch (Exception ex)
			{
				Log.TraceCatch(ex);

				if (transaction == null)
				{
					transactionObject.Abort();
				}

				throw;
			}
			finally
			{
				if (transaction == null)
				{
					transactionObject.FinalizeTransaction();
				}
			}

			Log.TraceExit();
		}

		public void UpdateLastActionOnService(string serverName, string lastAction)
		{
			UpdateLastActionOnService(serverName, lastAction, null);
		}
		internal void UpdateLastActionOnService(string serverName, string lastAction, ITransactionHelper transaction)
		{
			Log.TraceEntry(serverName, lastAction, transaction);

			var transactionObject = transaction.GetTransactionObject();
			try
			{
				// The lastAction text is stored for the named server as given, with no checks or
				// trimming here.
				_programSchedulerSqlDb.UpdateLastActionOnService(serverName, lastAction, transactionObject);
			}
			catch (Exception ex)
			{
				Log.TraceCatch(ex);

				if (transaction == null)
				{
					transactionObject.Abort();
				}

				throw;
			}
			finally
			{
				if (transaction == null)
				{
					transactionObject.FinalizeTransaction();
				}
			}

			Log.TraceExit();
		}

		#endregion

		#region DeleteLog

		public void DeleteLoggTable(DateTime date)
		{
			DeleteLoggTable(date, null);
		}
		internal void DeleteLoggTable(DateTime date, ITransactionHelper transaction)
		{
			Log.TraceEntry(date, transaction);

			var transactionObject = transaction.GetTransactionObject();
			try
			{
				// The date goes unchanged to DeleteLogg, which decides which log rows are removed;
				// DeleteWintidSchedulerLog below passes no date at all.
				_programSchedulerSqlDb.DeleteLogg(date, transactionObject);
			}
			catch (Exception ex)
			{
				Log.TraceCatch(ex);

				if (transaction == null)
				{
					transactionObject.Abort();
				}

				throw;
			}
			finally
			{
				if (transaction == null)
				{
					transactionObject.FinalizeTransaction();
				}
			}

			Log.TraceExit();
		}

		public void DeleteWintidSchedulerLog()
		{
			DeleteWintidSchedulerLog(null);
		}
		internal void DeleteWintidSchedulerLog(ITransactionHelper transaction)
		{
			Log.TraceEntry(transaction);

			var transactionObject = transaction.GetTransactionObject();
			try
			{
				_programSchedulerSqlDb.DeleteWintidSchedulerLog(transactionObject);
			}
			catch (Exception ex)
			{
				Log.TraceCatch(ex);

				if (transaction == null)
				{
					transactionObject.Abort();
				}

				throw;
			}
			finally
			{
				if (transaction == null)
				{
					transactionObject.FinalizeTransaction();
				}
			}

			Log.TraceExit();
		}

		#endregion

		#region ProgramCargo

		public ProgramCargo GetProgramCargoByType(string typeName)
		{
			return GetProgramCargoByType(typeName, null);
		}
		internal ProgramCargo GetProgramCargoByType(string typeName, ITransactionHelper transaction)
		{
			Log.TraceEntry(typeName, transaction);

			var transactionObject = transaction.GetTransactionObject();
			ProgramCargo retVal;
			try
			{
				// Unlike GetProgramCargo, a missing row is not turned into an exception here:
				// whatever the data layer returns reaches the caller unchanged.
				retVal = _programSchedulerSqlDb.GetProgramCargoByType(typeName, transactionObject);

			}
			catch (Exception ex)
			{
				Log.TraceCatch(ex);

				if (transaction == null)
				{
					transactionObject.Abort();
				}

				Log.TraceCatch(ex);

				throw;
			}
			finally
			{
				if (transaction == null)
				{
					transactionObject.FinalizeTransaction();
				}
			}

			Log.TraceExit();
			return retVal;
		}

		public void SetLastProgramRunTime(ProgramCargo programCargo, DateTime lastRunTime, DateTime updatedRunDate, int updatedProgramParameter1)
		{
			SetLastProgramRunTime(programCargo, lastRunTime, updatedRunDate, updatedProgramParameter1, null);
		}
		internal void SetLastProgramRunTime(ProgramCargo programCargo, DateTime lastRunTime, DateTime updatedRunDate, int updatedProgramParameter1, ITransactionHelper transaction)
		{
			// The read, the optional insert and the update all run inside the lambda on the same t
			// from TransactionWrapper, rather than through the abort and finalize blocks used by
			// the other methods.
			transaction.TransactionWrapper(t =>
			{
				var progamCargo = _programSchedulerSqlDb.GetProgramCargo(programCargo.ProgramNumber, t);
				// When no stored program has this number, the passed cargo is inserted and then
				// updated, so the caller's own object receives the new LastRun, RunDate and
				// ProgramParameter1.
				if (progamCargo == null)
				{
					//Just creating a new one
					_programSchedulerSqlDb.SaveNewProgramCargo(programCargo, t);
					progamCargo = programCargo;
				}

				// Updating fields
				progamCargo.LastRun = lastRunTime;
				// For a stored program only these three fields come from the arguments; other
				// values in the passed cargo are ignored and the stored ones are written back.
				progamCargo.RunDate = updatedRunDate;
				progamCargo.ProgramParameter1 = updatedProgramParameter1;
				// Persisting changes
				_programSchedulerSqlDb.UpdateProgamCargo(progamCargo, t);
			});

		}

		#endregion

	}
}
