/*
 * Deletes every row matched to one position id from five tables, and inserts one row into
 * ansatt_frigruppe_utvalg, each as a single parameterized SQL statement. The five delete methods
 * share one sequence: trace entry, build the positionId parameter, put the provider's parameter
 * name into the DELETE text, run it on its own or inside the caller's transaction, then trace and
 * wrap any failure. Nothing here orders the deletes. A caller that needs them to succeed or fail
 * together must pass the same transaction to each one.
 */
using SupportLibrary.Data;
using SupportLibrary.Logging;
using System;
using System.Data;

namespace Calmeria.DataAccess
{
	public partial class AnsattSqlDB : AbstractDataAccess
	{
		/// <summary>
		/// Static, so one logger serves every instance; the methods in this part of the class use
		/// it for entry, exit and catch tracing.
		/// </summary>
		private static readonly ITraceLog Log = SupportLibrary.Logging.LogHelper.GetTraceLogger(typeof(AnsattSqlDB));

		/// <summary>
		/// Deletes all personligprosjekt rows whose ansattnr equals positionId. A null transaction
		/// selects the ExecuteNonQuery overload without one; otherwise the statement joins the
		/// caller's transaction. The affected-row count is thrown away, so the caller cannot tell
		/// deleting nothing from deleting many.
		/// </summary>
		public void DeletePersonligProsjekt(long positionId, ITransactionHelper transaction)
		{
			Log.TraceEntry(positionId, transaction);

			IDataHelper dataHelper = DataHelper.GetDataHelperObject();
			IDataParameter[] parameters = new IDataParameter[] { DataHelper.GetParameter("positionId", positionId) };

			// Only the parameter name goes into the SQL text, and the id value travels in the
			// parameters array. The name given here must match the one passed to GetParameter, or
			// the placeholder has no value to bind to.
			string sqlQuery = @"DELETE FROM personligprosjekt WHERE ansattnr=" + DataHelper.GetParameterName("positionId");

			try
			{
				if (transaction == null)
				{
					dataHelper.ExecuteNonQuery(CommandType.Text, sqlQuery, parameters);
				}
				else
				{
					dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sqlQuery, parameters);
				}
			}
			catch (Exception e)
			{
				// The exception is traced and then wrapped, with the table name in the message;
				// because of the throw, TraceExit below runs only on success.
				Log.TraceCatch(e);
				throw new SupportLibrary.Exceptions.CouldNotFetchDataException("Unable to delete from personligprosjekt.", e);
			}
			Log.TraceExit();
		}


		/// <summary>
		/// Same sequence as DeletePersonligProsjekt, against personligprosjektresultat keyed by
		/// ansattnr.
		/// </summary>
		public void DeletePersonligProsjektResultat(long positionId, ITransactionHelper transaction)
		{
			Log.TraceEntry(positionId, transaction);

			IDataHelper dataHelper = DataHelper.GetDataHelperObject();
			IDataParameter[] parameters = new IDataParameter[] { DataHelper.GetParameter("positionId", positionId) };

			string sqlQuery = @"DELETE FROM personligprosjektresultat WHERE ansattnr=" + DataHelper.GetParameterName("positionId");

			try
			{
				if (transaction == null)
				{
					dataHelper.ExecuteNonQuery(CommandType.Text, sqlQuery, parameters);
				}
				else
				{
					dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sqlQuery, parameters);
				}
			}
			catch (Exception e)
			{
				Log.TraceCatch(e);
				throw new SupportLibrary.Exceptions.CouldNotFetchDataException("Unable to delete from personligprosjektresultat.", e);
			}
			Log.TraceExit();
		}

		/// <summary>
		/// Same sequence, but in this table the key column is ansatt_nr, not ansattnr.
		/// </summary>
		public void DeleteProdEksport(long positionId, ITransactionHelper transaction)
		{
			Log.TraceEntry(positionId, transaction);

			IDataHelper dataHelper = DataHelper.GetDataHelperObject();
			IDataParameter[] parameters = new IDataParameter[] { DataHelper.GetParameter("positionId", positionId) };

			string sqlQuery = @"DELETE FROM prod_eksport WHERE ansatt_nr=" + DataHelper.GetParameterName("positionId");

			try
			{
				if (transaction == null)
				{
					dataHelper.ExecuteNonQuery(CommandType.Text, sqlQuery, parameters);
				}
				else
				{
					dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sqlQuery, parameters);
				}
			}
			catch (Exception e)
			{
				Log.TraceCatch(e);
				throw new SupportLibrary.Exceptions.CouldNotFetchDataException("Unable to delete from prod_eksport.", e);
			}
			Log.TraceExit();
		}

		/// <summary>
		/// The key column here is rau_ansatt_nr; if that column is renamed, this string must change
		/// with it.
		/// </summary>
		public void DeleteRappAnsutvalg(long positionId, ITransactionHelper transaction)
		{
			Log.TraceEntry(positionId, transaction);

			IDataHelper dataHelper = DataHelper.GetDataHelperObject();
			IDataParameter[] parameters = new IDataParameter[] { DataHelper.GetParameter("positionId", positionId) };

			string sqlQuery = @"DELETE FROM rapp_ansutvalg WHERE rau_ansatt_nr=" + DataHelper.GetParameterName("positionId");

			try
			{
				if (transaction == null)
				{
					dataHelper.ExecuteNonQuery(CommandType.Text, sqlQuery, parameters);
				}
				else
				{
					dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sqlQuery, parameters);
				}
			}
			catch (Exception e)
			{
				Log.TraceCatch(e);
				throw new SupportLibrary.Exceptions.CouldNotFetchDataException("Unable to delete from rapp_ansutvalg.", e);
			}
			Log.TraceExit();
		}

		/// <summary>
		/// Same sequence against saldi_import, keyed by ansatt_nr.
		/// </summary>
		public void DeleteSaldiImport(long positionId, ITransactionHelper transaction)
		{
			Log.TraceEntry(positionId, transaction);

			IDataHelper dataHelper = DataHelper.GetDataHelperObject();
			IDataParameter[] parameters = new IDataParameter[] { DataHelper.GetParameter("positionId", positionId) };

			string sqlQuery = @"DELETE FROM saldi_import WHERE ansatt_nr=" + DataHelper.GetParameterName("positionId");

			try
			{
				if (transaction == null)
				{
					dataHelper.ExecuteNonQuery(CommandType.Text, sqlQuery, parameters);
				}
				else
				{
					dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sqlQuery, parameters);
				}
			}
			catch (Exception e)
			{
				Log.TraceCatch(e);
				throw new SupportLibrary.Exceptions.CouldNotFetchDataException("Unable to delete from saldi_import.", e);
			}
			Log.TraceExit();
		}

		/// <summary>
		/// Inserts one (frigruppeId, frigruppeUtvalgNr, positionId) row, and nothing here checks
		/// for an identical row that already exists. Unlike the delete methods it has no try/catch,
		/// so database errors reach the caller unwrapped and untraced, and TraceExit is skipped.
		/// </summary>
		public void SaveEmployeePositionSubGroupsSelection(long positionId, int frigruppeId, int frigruppeUtvalgNr, ITransactionHelper transaction)
		{
			Log.TraceEntry(positionId, frigruppeId, frigruppeUtvalgNr, transaction);

			IDataHelper dataHelper = DataHelper.GetDataHelperObject();

			IDataParameter[] parameters = new IDataParameter[]
			{
				DataHelper.GetParameter("frigruppeId", frigruppeId),
				DataHelper.GetParameter("frigruppeUtvalgNr", frigruppeUtvalgNr),
				DataHelper.GetParameter("positionId", positionId)
			};

			string sqlQuery = @"INSERT INTO ansatt_frigruppe_utvalg (frigruppe_id, frigruppe_utvalg_nr, ansatt_nr) VALUES (" + DataHelper.GetParameterName("frigruppeId") + "," + DataHelper.GetParameterName("frigruppeUtvalgNr") + "," + DataHelper.GetParameterName("positionId") + ")";

			if (transaction == null)
			{
				dataHelper.ExecuteNonQuery(CommandType.Text, sqlQuery, parameters);
			}
			else
			{
				dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sqlQuery, parameters);
			}
			Log.TraceExit();
		}
	}
}
