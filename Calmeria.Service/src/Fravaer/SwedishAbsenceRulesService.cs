/*
 * Saves, deletes and reads Swedish absence rules, keyed by agreement number, together with their
 * code rows. Each public method passes a null transaction to its internal overload. That overload
 * gets a helper from DataHelper.GetTransactionObject and creates a SwedishAbsenceRulesSqlDB for
 * the call. When the transaction is null, the method owns the helper: it aborts it on an exception
 * and finalizes it in finally. When a caller passes a transaction, it does neither, and the caller
 * decides the outcome. Every exception is logged and rethrown.
 */
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Fravaer;
using System;
#pragma warning disable 1591
using System.Collections.Generic;
using Calmeria.Cargo.Felles;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Notification;
using SupportLibrary.Caching;
using SupportLibrary.Data;
using SupportLibrary.Logging;

namespace Calmeria.Service.Fravaer
{
	public class SwedishAbsenceRulesService : AbstractService
	{
		private static readonly ITraceLog _log = LogHelper.GetTraceLogger(typeof(SwedishAbsenceRulesService));

		public SwedishAbsenceRulesService()
		{
			_log.TraceEntry();
			_log.TraceExit();
		}

		public void SaveSykSeverige(SykSverigeCargo cargo, List<SykSverigeKoderCargo> cargoList)
		{
			SaveSykSeverige(cargo, cargoList, null);
		}

		/// <summary>
		/// The name check runs first for both new and existing rules, so a name conflict stops the
		/// save before any insert or update.
		/// </summary>
		internal void SaveSykSeverige(SykSverigeCargo cargo, List<SykSverigeKoderCargo> cargoList, ITransactionHelper transaction)
		{
			_log.TraceEntry(cargo, cargoList, transaction);

			ITransactionHelper helper = DataHelper.GetTransactionObject(transaction);
			try
			{
				DataAccess.Fravaer.SwedishAbsenceRulesSqlDB dbSwedishAbsenceRules = new DataAccess.Fravaer.SwedishAbsenceRulesSqlDB();
				if (dbSwedishAbsenceRules.CheckIfSykSeverigeNameExist(cargo.AvtaleNr, cargo.Navn, helper))
				{
					throw new System.Data.ConstraintException("Error: Swedish Absence Rule name=" + cargo.Navn + "  already exist. Avtal Number=" + cargo.AvtaleNr + " not saved.");
				}
				else if (cargo.IsNew)
				{
					// A new rule also needs an agreement number that is not yet in use. Otherwise
					// it throws before anything is written.
					if (dbSwedishAbsenceRules.CheckIfSykSverigeIDIsInUse(cargo.AvtaleNr, helper))
					{
						throw new System.Data.ConstraintException("Error: Swedish Absence Rule ID=" + cargo.AvtaleNr + "  already exist. Avtal Number=" + cargo.AvtaleNr + " not saved.");
					}

					// The rule row is inserted before its code rows, which refer to it by
					// AvtaleNr.
					dbSwedishAbsenceRules.NewSykSverige(cargo, helper);

					foreach (var utpkt in cargoList)
					{
						dbSwedishAbsenceRules.NewSykSverigeKoder(cargo.AvtaleNr, utpkt, helper);
					}
				}
				else
				{
					dbSwedishAbsenceRules.UpdateSykSverige(cargo, helper);

					// On update the code rows are replaced wholesale: all rows for AvtaleNr are
					// deleted and cargoList is reinserted. An empty cargoList leaves the rule with
					// no code rows.
					dbSwedishAbsenceRules.DeleteSykSverigeKoder(cargo.AvtaleNr, helper);

					foreach (var utpkt in cargoList)
					{
						dbSwedishAbsenceRules.NewSykSverigeKoder(cargo.AvtaleNr, utpkt, helper);
					}
				}
			}
			catch (Exception e)
			{
				// Only a transaction created here is aborted. A passed-in transaction is left to
				// its owner.
				if (transaction == null)
				{
					helper.Abort();
				}

				_log.TraceCatch(e);
				throw;
			}
			finally
			{
				if (transaction == null)
				{
					// This runs on both success and failure, after Abort when there was an
					// exception.
					helper.FinalizeTransaction();
				}
			}

			_log.TraceExit();
		}

		public int DeleteSykSeverige(int avtalNr)
		{
			return DeleteSykSeverige(avtalNr, null);
		}

		internal int DeleteSykSeverige(int avtalNr, ITransactionHelper transaction)
		{
			_log.TraceEntry(avtalNr, transaction);

			ITransactionHelper helper = DataHelper.GetTransactionObject(transaction);
			int rows;

			try
			{
				var dbSwedishAbsenceRules = new DataAccess.Fravaer.SwedishAbsenceRulesSqlDB();
				// Code rows are deleted before the rule row. Because rows is overwritten, the
				// returned count comes from the rule delete alone.
				rows = dbSwedishAbsenceRules.DeleteSykSverigeKoder(avtalNr, helper);
				rows = dbSwedishAbsenceRules.DeleteSykSverige(avtalNr, helper);
			}
			catch (Exception e)
			{
				if (transaction == null)
				{
					helper.Abort();
				}

				_log.TraceCatch(e);
				throw;
			}
			finally
			{
				if (transaction == null)
				{
					helper.FinalizeTransaction();
				}
			}

			_log.TraceExit(rows);
			return rows;
		}

		public List<SykSverigeKoderCargo> GetSykSverigeKoder(int avtalNr)
		{
			return GetSykSverigeKoder(avtalNr, null);
		}

		internal List<SykSverigeKoderCargo> GetSykSverigeKoder(int avtalNr, ITransactionHelper transaction)
		{
			_log.TraceEntry(avtalNr, transaction);

			ITransactionHelper helper = DataHelper.GetTransactionObject(transaction);
			List<SykSverigeKoderCargo> cargo = null;
			
			try
			{
				var dbSwedishAbsenceRules = new DataAccess.Fravaer.SwedishAbsenceRulesSqlDB();
				// The rows are read within the helper's transaction, so with a caller's
				// transaction they include that transaction's uncommitted writes.
				cargo = dbSwedishAbsenceRules.GetSykSverigeKoder(avtalNr, helper);
			}
			catch (Exception e)
			{
				if (transaction == null)
				{
					helper.Abort();
				}

				_log.TraceCatch(e);
				throw;
			}
			finally
			{
				if (transaction == null)
				{
					helper.FinalizeTransaction();
				}
			}

			_log.TraceExit(cargo);
			return cargo;
		}

		public GeneriskIdOgCargoListe<int, SykSverigeCargo> ListSykSverige()
		{
			return ListSykSverige(null);
		}

		/// <summary>
		/// Unlike the other overloads this one is static, so it can be called without an instance.
		/// It uses only the static logger.
		/// </summary>
		internal static GeneriskIdOgCargoListe<int, SykSverigeCargo> ListSykSverige(ITransactionHelper transaction)
		{
			_log.TraceEntry(transaction);

			ITransactionHelper helper = DataHelper.GetTransactionObject(transaction);
			GeneriskIdOgCargoListe<int, SykSverigeCargo> ret;
			try
			{
				var dbSwedishAbsenceRules = new DataAccess.Fravaer.SwedishAbsenceRulesSqlDB();

				ret = dbSwedishAbsenceRules.ListSykSverige(helper);
			}
			catch (Exception e)
			{
				// This logs before aborting, while the other methods abort before logging. Either
				// way the exception is rethrown unchanged.
				_log.TraceCatch("En feil oppsto ved henting av Grunndata", e);
				if (transaction == null)
				{
					helper.Abort();
				}

				throw;
			}
			finally
			{
				if (transaction == null)
				{
					helper.FinalizeTransaction();
				}
			}

			_log.TraceExit(ret);
			return ret;
		}
	}
}
