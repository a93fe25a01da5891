/*
 * Rewrites or removes the rows that belong to one employee number across many tables, one SQL
 * statement per method. Each method gets a fresh IDataHelper and builds SQL whose placeholders
 * come from DataHelper.GetParameterName. It binds the values with DataHelper.GetParameter and runs
 * the statement either on its own or inside the ITransactionHelper the caller passes. The methods
 * share no state, so the caller chooses which tables to touch and in what order; for stemp_par the
 * copy must run before the old rows are deleted. Errors reach the caller as exceptions, and only
 * DeleteAntallVrakOverf logs and wraps them.
 */
namespace Calmeria.DataAccess
{
	using System;
	using System.Data;

	using Resources;
	using SupportLibrary.Logging;
	using SupportLibrary.Data;
	using SupportLibrary.Exceptions;


		
	public partial class AnsattSqlDB : AbstractDataAccess
	{
		#region Constants
		
		
	
		#endregion

		#region Private Data
		#endregion

		#region Private Methods      
		
		#endregion

		#region Public Methods

		/// <summary>
		/// Change all references to oldAnsattNr with newAnsattNr in Antall_vrak_overf
		/// <paramref name="oldAnsattNr"/>
		/// <paramref name="newAnsattNr"/>
		/// <paramref name="transaction"></paramref>
		///</summary>
		public void ChangeEmployeeIDInAntallVrakOverf(long oldAnsattNr, long newAnsattNr, ITransactionHelper transaction)
		{
			// The entry trace records both numbers and the transaction. The matching TraceExit
			// runs only when the statement succeeds, because an exception leaves the method before
			// reaching it.
			Log.TraceEntry(new object[]{oldAnsattNr, newAnsattNr, transaction});

			// Declared outside the try so the finally block can see it. It stays null if
			// ExecuteReader throws, and the null check there covers that case.
			IDataReader dr = null;

			// A helper object is fetched on every call rather than kept in a field, so calls do
			// not depend on each other.
			IDataHelper dh = DataHelper.GetDataHelperObject();

			// The values are bound as parameters, not pasted into the text. With oldAnsattNr 1001
			// and newAnsattNr 2002, every row whose ansatt_nr is 1001 becomes 2002. When no rows
			// match, nothing happens and no error is raised, because no affected-row count is
			// read.
			string sql = "update Antall_vrak_overf set ansatt_nr = " + DataHelper.GetParameterName("newAnsattNr") +
				" where ansatt_nr = " + DataHelper.GetParameterName("oldAnsattNr");
			try
			{

				// Listed in the order the placeholders appear in the SQL: the new value first, the
				// old value second.
				IDataParameter[] dataParams = new IDataParameter[] 
					{ 
						DataHelper.GetParameter("newAnsattNr", newAnsattNr),
						DataHelper.GetParameter("oldAnsattNr", oldAnsattNr)
					};

				// The UPDATE runs through ExecuteReader, and the reader it returns is only closed,
				// never read. A null transaction selects the overload without one; otherwise the
				// statement joins the caller's transaction, so several of these methods can share
				// it.
				if(transaction == null)
					dr = dh.ExecuteReader(CommandType.Text,	sql, dataParams);
				else
					dr = dh.ExecuteReader(transaction, CommandType.Text,	sql, dataParams);

			}
			finally
			{
				// Closing here releases the reader whether the update succeeded or threw. There is
				// no catch, so a database error reaches the caller unchanged.
				if(dr != null)
					dr.Close();
			}

			Log.TraceExit();

		}

		/// <summary>
		/// Delete data from antall vrak overf
		/// </summary>
		/// <param name="positionId"></param>
		/// <param name="transaction"></param>
		public void DeleteAntallVrakOverf(long positionId, ITransactionHelper transaction)
		{
			// Unlike its siblings, this method uses ExecuteNonQuery and wraps failures in its own
			// exception type.
			Log.TraceEntry(new object[]{positionId,transaction});

			IDataHelper dh = DataHelper.GetDataHelperObject();
			// The value named positionId is compared with the ansatt_nr column, so the number
			// passed in is matched as an employee number. Every row carrying it is removed, and
			// zero matches is not an error.
			IDataParameter[] dataParams = new IDataParameter[] {DataHelper.GetParameter("positionId", positionId)};
			string sql = "DELETE FROM Antall_vrak_overf WHERE ansatt_nr=" + DataHelper.GetParameterName("positionId");

			try
			{
				// ExecuteNonQuery returns no reader, so there is nothing to close and no finally
				// block. The null check picks the standalone or the transactional overload, as in
				// the other methods.
				if(transaction == null)
					dh.ExecuteNonQuery(CommandType.Text, sql, dataParams);
				else
					dh.ExecuteNonQuery(transaction, CommandType.Text, sql, dataParams);
			}
			catch(Exception e)
			{
				// The failure is logged before it is wrapped. TraceExit below is skipped on this
				// path.
				Log.TraceCatch(e);
				// Callers see a CouldNotFetchDataException even though the statement is a delete.
				// The original exception is kept as the inner exception, so the database error is
				// not lost.
				throw new CouldNotFetchDataException("Unable to delete from antall_vrak_overf.", e);
			}

			Log.TraceExit();
		}


		/// <summary>
		/// Change all references to oldAnsattNr with newAnsattNr in Bruker
		/// <paramref name="oldAnsattNr"/>
		/// <paramref name="newAnsattNr"/>
		/// <paramref name="transaction"></paramref>
		///</summary>
		public void ChangeEmployeeIDInBruker(long oldAnsattNr, long newAnsattNr, ITransactionHelper transaction)
		{
			// Same shape as ChangeEmployeeIDInAntallVrakOverf, but both the SET and the WHERE use
			// the bruker_ansatt_nr column of Bruker.
			Log.TraceEntry(new object[]{oldAnsattNr, newAnsattNr, transaction});

			IDataReader dr = null;

			IDataHelper dh = DataHelper.GetDataHelperObject();

			string sql = "update Bruker set bruker_ansatt_nr = " + DataHelper.GetParameterName("newAnsattNr") +
				" where bruker_ansatt_nr = " + DataHelper.GetParameterName("oldAnsattNr");
			try
			{

				// Only the new number goes through DataHelper.LongMin2null before it is bound. The
				// old number is bound as given, so the match in the WHERE clause works exactly as
				// in the other methods.
				IDataParameter[] dataParams = new IDataParameter[] 
					{ 
						DataHelper.GetParameter("newAnsattNr", DataHelper.LongMin2null(newAnsattNr)),
						DataHelper.GetParameter("oldAnsattNr", oldAnsattNr)
					};

				// Runs inside the caller's transaction when one is given. Without one, the Bruker
				// update stands alone and is not tied to the updates of the other tables.
				if(transaction == null)
					dr = dh.ExecuteReader(CommandType.Text,	sql, dataParams);
				else
					dr = dh.ExecuteReader(transaction, CommandType.Text,	sql, dataParams);

			}
			finally
			{
				if(dr != null)
					dr.Close();
			}

			// Reached only on success. If the update throws, the finally block still closes the
			// reader and the exception passes this point by.
			Log.TraceExit();

		}

		/// <summary>
		/// Change all references to oldAnsattNr with newAnsattNr in Daglig_resultat
		/// <paramref name="oldAnsattNr"/>
		/// <paramref name="newAnsattNr"/>
		/// <paramref name="transaction"></paramref>
		///</summary>
		public void ChangeEmployeeIDInDagligResultat(long oldAnsattNr, long newAnsattNr, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[]{oldAnsattNr, newAnsattNr, transaction});

			IDataReader dr = null;

			IDataHelper dh = DataHelper.GetDataHelperObject();

			// Moves Daglig_resultat rows from the old number to the new. If the two numbers are
			// equal, the rows match but keep their value.
			string sql = "update Daglig_resultat set ansatt_nr = " + DataHelper.GetParameterName("newAnsattNr") +
				" where ansatt_nr = " + DataHelper.GetParameterName("oldAnsattNr");
			try
			{

				IDataParameter[] dataParams = new IDataParameter[] 
					{ 
						DataHelper.GetParameter("newAnsattNr", newAnsattNr),
						DataHelper.GetParameter("oldAnsattNr", oldAnsattNr)
					};

				// The reader is requested even though an UPDATE returns no result set; the finally
				// block exists only to release it.
				if(transaction == null)
					dr = dh.ExecuteReader(CommandType.Text,	sql, dataParams);
				else
					dr = dh.ExecuteReader(transaction, CommandType.Text,	sql, dataParams);

			}
			finally
			{
				if(dr != null)
					dr.Close();
			}

			Log.TraceExit();

		}

		/// <summary>
		/// Change all references to oldAnsattNr with newAnsattNr in Adgang_Stemplinger
		/// <paramref name="oldAnsattNr"/>
		/// <paramref name="newAnsattNr"/>
		/// <paramref name="transaction"></paramref>
		///</summary>
		public void ChangeEmployeeIDInAdgangStemplinger(long oldAnsattNr, long newAnsattNr, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[]{oldAnsattNr, newAnsattNr, transaction});

			IDataReader dr = null;

			IDataHelper dh = DataHelper.GetDataHelperObject();

			// Renumbers Adgang_Stemplinger rows. Calling DeleteAdgangStemplinger with the same old
			// number after this finds nothing, because the rows now carry the new number.
			string sql = "update Adgang_Stemplinger set ansatt_nr = " + DataHelper.GetParameterName("newAnsattNr") +
				" where ansatt_nr = " + DataHelper.GetParameterName("oldAnsattNr");
			try
			{

				IDataParameter[] dataParams = new IDataParameter[] 
					{ 
						DataHelper.GetParameter("newAnsattNr", newAnsattNr),
						DataHelper.GetParameter("oldAnsattNr", oldAnsattNr)
					};

				// With a transaction, this change and the other table updates made through it stay
				// together under the caller's control.
				if(transaction == null)
					dr = dh.ExecuteReader(CommandType.Text,	sql, dataParams);
				else
					dr = dh.ExecuteReader(transaction, CommandType.Text,	sql, dataParams);

			}
			finally
			{
				if(dr != null)
					dr.Close();
			}

			Log.TraceExit();

		}

		/// <summary>
		/// Change all references to oldAnsattNr with newAnsattNr in Deler_uttak
		/// <paramref name="oldAnsattNr"/>
		/// <paramref name="newAnsattNr"/>
		/// <paramref name="transaction"></paramref>
		///</summary>
		public void ChangeEmployeeIDInDelerUttak(long oldAnsattNr, long newAnsattNr, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[]{oldAnsattNr, newAnsattNr, transaction});

			IDataReader dr = null;

			IDataHelper dh = DataHelper.GetDataHelperObject();

			// Deler_uttak uses the plain ansatt_nr column on both sides. Any error the database
			// raises for the new value passes through unwrapped.
			string sql = "update Deler_uttak set ansatt_nr = " + DataHelper.GetParameterName("newAnsattNr") +
				" where ansatt_nr = " + DataHelper.GetParameterName("oldAnsattNr");
			try
			{

				IDataParameter[] dataParams = new IDataParameter[] 
					{ 
						DataHelper.GetParameter("newAnsattNr", newAnsattNr),
						DataHelper.GetParameter("oldAnsattNr", oldAnsattNr)
					};

				// The two ExecuteReader overloads differ only by the leading transaction argument;
				// the SQL and parameters are identical in both branches.
				if(transaction == null)
					dr = dh.ExecuteReader(CommandType.Text,	sql, dataParams);
				else
					dr = dh.ExecuteReader(transaction, CommandType.Text,	sql, dataParams);

			}
			finally
			{
				if(dr != null)
					dr.Close();
			}

			Log.TraceExit();

		}

		/// <summary>
		/// Change all references to oldAnsattNr with newAnsattNr in Fast_overtidskode
		/// <paramref name="oldAnsattNr"/>
		/// <paramref name="newAnsattNr"/>
		/// <paramref name="transaction"></paramref>
		///</summary>
		public void ChangeEmployeeIDInFastOvertidskode(long oldAnsattNr, long newAnsattNr, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[]{oldAnsattNr, newAnsattNr, transaction});

			IDataReader dr = null;

			IDataHelper dh = DataHelper.GetDataHelperObject();

			// Fast_overtidskode follows the same pattern. With old 1001 and new 2002, only rows
			// holding exactly 1001 change.
			string sql = "update Fast_overtidskode set ansatt_nr = " + DataHelper.GetParameterName("newAnsattNr") +
				" where ansatt_nr = " + DataHelper.GetParameterName("oldAnsattNr");
			try
			{

				IDataParameter[] dataParams = new IDataParameter[] 
					{ 
						DataHelper.GetParameter("newAnsattNr", newAnsattNr),
						DataHelper.GetParameter("oldAnsattNr", oldAnsattNr)
					};

				// The method assumes nothing about the transaction beyond null or not-null; a
				// non-null value is handed straight to the helper.
				if(transaction == null)
					dr = dh.ExecuteReader(CommandType.Text,	sql, dataParams);
				else
					dr = dh.ExecuteReader(transaction, CommandType.Text,	sql, dataParams);

			}
			finally
			{
				// Without this close, an exception thrown after the reader was created would leave
				// it open.
				if(dr != null)
					dr.Close();
			}

			Log.TraceExit();

		}

		/// <summary>
		/// Change all references to oldAnsattNr with newAnsattNr in Frav_eksport
		/// <paramref name="oldAnsattNr"/>
		/// <paramref name="newAnsattNr"/>
		/// <paramref name="transaction"></paramref>
		///</summary>
		public void ChangeEmployeeIDInFravEksport(long oldAnsattNr, long newAnsattNr, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[]{oldAnsattNr, newAnsattNr, transaction});

			IDataReader dr = null;

			IDataHelper dh = DataHelper.GetDataHelperObject();

			// Frav_eksport is updated by the same SET/WHERE pair; the number of rows changed is
			// neither returned nor checked.
			string sql = "update Frav_eksport set ansatt_nr = " + DataHelper.GetParameterName("newAnsattNr") +
				" where ansatt_nr = " + DataHelper.GetParameterName("oldAnsattNr");
			try
			{

				IDataParameter[] dataParams = new IDataParameter[] 
					{ 
						DataHelper.GetParameter("newAnsattNr", newAnsattNr),
						DataHelper.GetParameter("oldAnsattNr", oldAnsattNr)
					};

				// The null branch runs the update on its own, so a failure here cannot undo
				// changes already made to other tables by earlier calls.
				if(transaction == null)
					dr = dh.ExecuteReader(CommandType.Text,	sql, dataParams);
				else
					dr = dh.ExecuteReader(transaction, CommandType.Text,	sql, dataParams);

			}
			finally
			{
				if(dr != null)
					dr.Close();
			}

			Log.TraceExit();

		}

		/// <summary>
		/// Change all references to oldAnsattNr with newAnsattNr in Fravaer
		/// <paramref name="oldAnsattNr"/>
		/// <paramref name="newAnsattNr"/>
		/// <paramref name="transaction"></paramref>
		///</summary>
		public void ChangeEmployeeIDInFravaer(long oldAnsattNr, long newAnsattNr, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[]{oldAnsattNr, newAnsattNr, transaction});

			IDataReader dr = null;

			IDataHelper dh = DataHelper.GetDataHelperObject();

			// Fravaer rows keyed by the old number move to the new one, and rows for other numbers
			// are untouched.
			string sql = "update Fravaer set ansatt_nr = " + DataHelper.GetParameterName("newAnsattNr") +
				" where ansatt_nr = " + DataHelper.GetParameterName("oldAnsattNr");
			try
			{

				IDataParameter[] dataParams = new IDataParameter[] 
					{ 
						DataHelper.GetParameter("newAnsattNr", newAnsattNr),
						DataHelper.GetParameter("oldAnsattNr", oldAnsattNr)
					};

				// Same dispatch as the other updates; the statement text does not depend on which
				// branch is taken.
				if(transaction == null)
					dr = dh.ExecuteReader(CommandType.Text,	sql, dataParams);
				else
					dr = dh.ExecuteReader(transaction, CommandType.Text,	sql, dataParams);

			}
			finally
			{
				if(dr != null)
					dr.Close();
			}

			// Marks successful completion in the trace log; the absence of this entry after
			// TraceEntry signals that the update threw.
			Log.TraceExit();

		}

		/// <summary>
		/// Change all references to oldAnsattNr with newAnsattNr in Lonn_eksport
		/// <paramref name="oldAnsattNr"/>
		/// <paramref name="newAnsattNr"/>
		/// <paramref name="transaction"></paramref>
		///</summary>
		public void ChangeEmployeeIDInLonnEksport(long oldAnsattNr, long newAnsattNr, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[]{oldAnsattNr, newAnsattNr, transaction});

			IDataReader dr = null;

			IDataHelper dh = DataHelper.GetDataHelperObject();

			// Lonn_eksport is renumbered like the other tables, with both values bound by name
			// through DataHelper.GetParameter.
			string sql = "update Lonn_eksport set ansatt_nr = " + DataHelper.GetParameterName("newAnsattNr") +
				" where ansatt_nr = " + DataHelper.GetParameterName("oldAnsattNr");
			try
			{

				IDataParameter[] dataParams = new IDataParameter[] 
					{ 
						DataHelper.GetParameter("newAnsattNr", newAnsattNr),
						DataHelper.GetParameter("oldAnsattNr", oldAnsattNr)
					};

				// The reader returned by either overload is only held so it can be closed.
				if(transaction == null)
					dr = dh.ExecuteReader(CommandType.Text,	sql, dataParams);
				else
					dr = dh.ExecuteReader(transaction, CommandType.Text,	sql, dataParams);

			}
			finally
			{
				if(dr != null)
					dr.Close();
			}

			Log.TraceExit();

		}

		/// <summary>
		/// Change all references to oldAnsattNr with newAnsattNr in Lonntill
		/// <paramref name="oldAnsattNr"/>
		/// <paramref name="newAnsattNr"/>
		/// <paramref name="transaction"></paramref>
		///</summary>
		public void ChangeEmployeeIDInLonnTill(long oldAnsattNr, long newAnsattNr, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[]{oldAnsattNr, newAnsattNr, transaction});

			IDataReader dr = null;

			IDataHelper dh = DataHelper.GetDataHelperObject();

			// Lonntill uses ansatt_nr on both sides, the same as most of the tables here.
			string sql = "update Lonntill set ansatt_nr = " + DataHelper.GetParameterName("newAnsattNr") +
				" where ansatt_nr = " + DataHelper.GetParameterName("oldAnsattNr");
			try
			{

				IDataParameter[] dataParams = new IDataParameter[] 
					{ 
						DataHelper.GetParameter("newAnsattNr", newAnsattNr),
						DataHelper.GetParameter("oldAnsattNr", oldAnsattNr)
					};

				// A caller that wants all tables changed or none passes the same transaction to
				// this and every sibling call.
				if(transaction == null)
					dr = dh.ExecuteReader(CommandType.Text,	sql, dataParams);
				else
					dr = dh.ExecuteReader(transaction, CommandType.Text,	sql, dataParams);

			}
			finally
			{
				if(dr != null)
					dr.Close();
			}

			Log.TraceExit();

		}

		/// <summary>
		/// Change all references to oldAnsattNr with newAnsattNr in Mps
		/// <paramref name="oldAnsattNr"/>
		/// <paramref name="newAnsattNr"/>
		/// <paramref name="transaction"></paramref>
		///</summary>
		public void ChangeEmployeeIDInMps(long oldAnsattNr, long newAnsattNr, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[]{oldAnsattNr, newAnsattNr, transaction});

			IDataReader dr = null;

			IDataHelper dh = DataHelper.GetDataHelperObject();

			// Mps names its employee column mps_ansatt_nr, so both the SET and the WHERE use that
			// column instead of ansatt_nr.
			string sql = "update Mps set mps_ansatt_nr = " + DataHelper.GetParameterName("newAnsattNr") +
				" where mps_ansatt_nr = " + DataHelper.GetParameterName("oldAnsattNr");
			try
			{

				IDataParameter[] dataParams = new IDataParameter[] 
					{ 
						DataHelper.GetParameter("newAnsattNr", newAnsattNr),
						DataHelper.GetParameter("oldAnsattNr", oldAnsattNr)
					};

				// Branches on the transaction exactly as the other update methods do.
				if(transaction == null)
					dr = dh.ExecuteReader(CommandType.Text,	sql, dataParams);
				else
					dr = dh.ExecuteReader(transaction, CommandType.Text,	sql, dataParams);

			}
			finally
			{
				if(dr != null)
					dr.Close();
			}

			Log.TraceExit();

		}

		/// <summary>
		/// Change all references to oldAnsattNr with newAnsattNr in Passordinfo
		/// <paramref name="oldAnsattNr"/>
		/// <paramref name="newAnsattNr"/>
		/// <paramref name="transaction"></paramref>
		///</summary>
		public void ChangeEmployeeIDInPassordInfo(long oldAnsattNr, long newAnsattNr, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[]{oldAnsattNr, newAnsattNr, transaction});

			IDataReader dr = null;

			IDataHelper dh = DataHelper.GetDataHelperObject();

			// Passordinfo rows move to the new number; zero matching rows leaves the table as it
			// was.
			string sql = "update Passordinfo set ansatt_nr = " + DataHelper.GetParameterName("newAnsattNr") +
				" where ansatt_nr = " + DataHelper.GetParameterName("oldAnsattNr");
			try
			{

				IDataParameter[] dataParams = new IDataParameter[] 
					{ 
						DataHelper.GetParameter("newAnsattNr", newAnsattNr),
						DataHelper.GetParameter("oldAnsattNr", oldAnsattNr)
					};

				// The parameter array is built inside the try, but the finally block closes only
				// the reader, so that array needs no cleanup.
				if(transaction == null)
					dr = dh.ExecuteReader(CommandType.Text,	sql, dataParams);
				else
					dr = dh.ExecuteReader(transaction, CommandType.Text,	sql, dataParams);

			}
			finally
			{
				if(dr != null)
					dr.Close();
			}

			Log.TraceExit();

		}

		/// <summary>
		/// Change all references to oldAnsattNr with newAnsattNr in Planlagt_fravaer
		/// <paramref name="oldAnsattNr"/>
		/// <paramref name="newAnsattNr"/>
		/// <paramref name="transaction"></paramref>
		///</summary>
		public void ChangeEmployeeIDInPlanlagtFravaer(long oldAnsattNr, long newAnsattNr, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[]{oldAnsattNr, newAnsattNr, transaction});

			IDataReader dr = null;

			IDataHelper dh = DataHelper.GetDataHelperObject();

			// Planlagt_fravaer is updated by the same pattern; only rows equal to oldAnsattNr are
			// affected.
			string sql = "update Planlagt_fravaer set ansatt_nr = " + DataHelper.GetParameterName("newAnsattNr") +
				" where ansatt_nr = " + DataHelper.GetParameterName("oldAnsattNr");
			try
			{

				IDataParameter[] dataParams = new IDataParameter[] 
					{ 
						DataHelper.GetParameter("newAnsattNr", newAnsattNr),
						DataHelper.GetParameter("oldAnsattNr", oldAnsattNr)
					};

				// A null transaction runs this update by itself; otherwise it joins the caller's
				// transaction.
				if(transaction == null)
					dr = dh.ExecuteReader(CommandType.Text,	sql, dataParams);
				else
					dr = dh.ExecuteReader(transaction, CommandType.Text,	sql, dataParams);

			}
			finally
			{
				if(dr != null)
					dr.Close();
			}

			Log.TraceExit();

		}

		/// <summary>
		/// Change all references to oldAnsattNr with newAnsattNr in Resultat_korreksjon
		/// <paramref name="oldAnsattNr"/>
		/// <paramref name="newAnsattNr"/>
		/// <paramref name="transaction"></paramref>
		///</summary>
		public void ChangeEmployeeIDInResultatKorreksjon(long oldAnsattNr, long newAnsattNr, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[]{oldAnsattNr, newAnsattNr, transaction});

			IDataReader dr = null;

			IDataHelper dh = DataHelper.GetDataHelperObject();

			// Resultat_korreksjon is renumbered using its ansatt_nr column.
			string sql = "update Resultat_korreksjon set ansatt_nr = " + DataHelper.GetParameterName("newAnsattNr") +
				" where ansatt_nr = " + DataHelper.GetParameterName("oldAnsattNr");
			try
			{

				IDataParameter[] dataParams = new IDataParameter[] 
					{ 
						DataHelper.GetParameter("newAnsattNr", newAnsattNr),
						DataHelper.GetParameter("oldAnsattNr", oldAnsattNr)
					};

				// Errors from either overload are not caught here; the finally block runs and the
				// exception continues to the caller.
				if(transaction == null)
					dr = dh.ExecuteReader(CommandType.Text,	sql, dataParams);
				else
					dr = dh.ExecuteReader(transaction, CommandType.Text,	sql, dataParams);

			}
			finally
			{
				if(dr != null)
					dr.Close();
			}

			Log.TraceExit();

		}

		/// <summary>
		/// Change all references to oldAnsattNr with newAnsattNr in Saldi_import
		/// <paramref name="oldAnsattNr"/>
		/// <paramref name="newAnsattNr"/>
		/// <paramref name="transaction"></paramref>
		///</summary>
		public void ChangeEmployeeIDInSaldiImport(long oldAnsattNr, long newAnsattNr, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[]{oldAnsattNr, newAnsattNr, transaction});

			IDataReader dr = null;

			IDataHelper dh = DataHelper.GetDataHelperObject();

			// Saldi_import is changed in place. Rows are not copied, so afterwards none remain
			// under the old number.
			string sql = "update Saldi_import set ansatt_nr = " + DataHelper.GetParameterName("newAnsattNr") +
				" where ansatt_nr = " + DataHelper.GetParameterName("oldAnsattNr");
			try
			{

				IDataParameter[] dataParams = new IDataParameter[] 
					{ 
						DataHelper.GetParameter("newAnsattNr", newAnsattNr),
						DataHelper.GetParameter("oldAnsattNr", oldAnsattNr)
					};

				// Same dispatch as above; the statement text is fixed before the branch.
				if(transaction == null)
					dr = dh.ExecuteReader(CommandType.Text,	sql, dataParams);
				else
					dr = dh.ExecuteReader(transaction, CommandType.Text,	sql, dataParams);

			}
			finally
			{
				if(dr != null)
					dr.Close();
			}

			Log.TraceExit();

		}

		/// <summary>
		/// Add references to oldAnsattNr with newAnsattNr in Stemp_par
		/// <paramref name="oldAnsattNr"/>
		/// <paramref name="newAnsattNr"/>
		/// <paramref name="transaction"></paramref>
		///</summary>
		public void ChangeEmployeeIDCopyStempPar(long oldAnsattNr, long newAnsattNr, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[]{oldAnsattNr, newAnsattNr, transaction});

			IDataReader dr = null;

			IDataHelper dh = DataHelper.GetDataHelperObject();

			// INSERT ... SELECT with no column list: the bound new number fills the first column,
			// and the ten listed columns are copied as they are. The selected values therefore
			// have to line up with the table's column order. Three rows under 1001 yield three new
			// rows under 2002, and the originals stay in place.
			string sql = "insert into stemp_par select " + DataHelper.GetParameterName("newAnsattNr") +
						 ", dato, jobb_nr, stemp_par_inntid, stemp_par_inn_versjon, stemp_par_uttid, stemp_par_ut_versjon, stemp_par_start_dag, stemp_par_slutt_dag, stemp_par_antall, stemp_par_vrak from stemp_par" + 
						 " where ansatt_nr = " +  DataHelper.GetParameterName("oldAnsattNr");
			try
			{

				// Both values are bound even though only the new one appears in the select list;
				// the old one is used by the WHERE.
				IDataParameter[] dataParams = new IDataParameter[] 
					{ 
						DataHelper.GetParameter("newAnsattNr", newAnsattNr),
						DataHelper.GetParameter("oldAnsattNr", oldAnsattNr)
					};

				// Must run before ChangeEmployeeIDDeleteStempPar for the same old number. In the
				// reverse order, the SELECT finds no rows and nothing is copied.
				if(transaction == null)
					dr = dh.ExecuteReader(CommandType.Text,	sql, dataParams);
				else
					dr = dh.ExecuteReader(transaction, CommandType.Text,	sql, dataParams);

			}
			finally
			{
				if(dr != null)
					dr.Close();
			}

			Log.TraceExit();

		}

		/// <summary>
		/// Delete references to oldAnsattNr in Stemp_par
		/// <paramref name="oldAnsattNr"/>
		/// <paramref name="transaction"></paramref>
		///</summary>
		public void ChangeEmployeeIDDeleteStempPar(long oldAnsattNr, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[]{oldAnsattNr, transaction});

			IDataReader dr = null;

			IDataHelper dh = DataHelper.GetDataHelperObject();

			// Removes every stemp_par row for the old number. After ChangeEmployeeIDCopyStempPar
			// has run, only the copies under the new number remain.
			string sql = "delete from stemp_par where ansatt_nr = " +  DataHelper.GetParameterName("oldAnsattNr");
			try
			{

				// Only one placeholder appears in this DELETE, so the array holds a single
				// parameter.
				IDataParameter[] dataParams = new IDataParameter[] 
					{ 
						DataHelper.GetParameter("oldAnsattNr", oldAnsattNr)
					};

				// The DELETE runs through ExecuteReader like the updates, not through
				// ExecuteNonQuery, and its failures are not wrapped.
				if(transaction == null)
					dr = dh.ExecuteReader(CommandType.Text,	sql, dataParams);
				else
					dr = dh.ExecuteReader(transaction, CommandType.Text,	sql, dataParams);

			}
			finally
			{
				if(dr != null)
					dr.Close();
			}

			Log.TraceExit();

		}

		/// <summary>
		/// Delete record from adgang_stemplinger by sent ansatt_nr
		/// <paramref name="oldAnsattNr"/>
		/// <paramref name="transaction"></paramref>
		///</summary>
		public void DeleteAdgangStemplinger(long oldAnsattNr, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] {oldAnsattNr, transaction});

			IDataReader dr = null;

			IDataHelper dh = DataHelper.GetDataHelperObject();

			// Deletes every adgang_stemplinger row for the number. Unlike DeleteAntallVrakOverf,
			// it does not log the exception and passes any database error through unwrapped.
			string sql = "DELETE FROM adgang_stemplinger WHERE ansatt_nr=" + DataHelper.GetParameterName("oldAnsattNr");
			try
			{

				IDataParameter[] dataParams = new IDataParameter[]
					{ 
						DataHelper.GetParameter("oldAnsattNr", oldAnsattNr)
					};

				// Giving it the same transaction as the other calls keeps this delete tied to
				// them.
				if(transaction == null)
					dr = dh.ExecuteReader(CommandType.Text,	sql, dataParams);
				else
					dr = dh.ExecuteReader(transaction, CommandType.Text,	sql, dataParams);
			}
			finally
			{
				if(dr != null)
					dr.Close();
			}

			Log.TraceExit();
		}

		/// <summary>
		/// Change all references to oldAnsattNr with newAnsattNr in Stemp_par_resultater
		/// <paramref name="oldAnsattNr"/>
		/// <paramref name="newAnsattNr"/>
		/// <paramref name="transaction"></paramref>
		///</summary>
		public void ChangeEmployeeIDInStempParResultater(long oldAnsattNr, long newAnsattNr, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[]{oldAnsattNr, newAnsattNr, transaction});

			IDataReader dr = null;

			IDataHelper dh = DataHelper.GetDataHelperObject();

			// Stemp_par_resultater is updated in place rather than copied, unlike stemp_par.
			string sql = "update Stemp_par_resultater set ansatt_nr = " + DataHelper.GetParameterName("newAnsattNr") +
				" where ansatt_nr = " + DataHelper.GetParameterName("oldAnsattNr");
			try
			{

				IDataParameter[] dataParams = new IDataParameter[] 
					{ 
						DataHelper.GetParameter("newAnsattNr", newAnsattNr),
						DataHelper.GetParameter("oldAnsattNr", oldAnsattNr)
					};

				// The update runs with or without the caller's transaction, by the same null check
				// as above.
				if(transaction == null)
					dr = dh.ExecuteReader(CommandType.Text,	sql, dataParams);
				else
					dr = dh.ExecuteReader(transaction, CommandType.Text,	sql, dataParams);

			}
			finally
			{
				if(dr != null)
					dr.Close();
			}

			Log.TraceExit();

		}

		/// <summary>
		/// Change all references to oldAnsattNr with newAnsattNr in Stempling_korreksjon
		/// <paramref name="oldAnsattNr"/>
		/// <paramref name="newAnsattNr"/>
		/// <paramref name="transaction"></paramref>
		///</summary>
		public void ChangeEmployeeIDInStemplingKorreksjon(long oldAnsattNr, long newAnsattNr, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[]{oldAnsattNr, newAnsattNr, transaction});

			IDataReader dr = null;

			IDataHelper dh = DataHelper.GetDataHelperObject();

			// Stempling_korreksjon keys on korr_ansatt_nr, so that column appears in both the SET
			// and the WHERE.
			string sql = "update Stempling_korreksjon set korr_ansatt_nr = " + DataHelper.GetParameterName("newAnsattNr") +
				" where korr_ansatt_nr = " + DataHelper.GetParameterName("oldAnsattNr");
			try
			{

				IDataParameter[] dataParams = new IDataParameter[] 
					{ 
						DataHelper.GetParameter("newAnsattNr", newAnsattNr),
						DataHelper.GetParameter("oldAnsattNr", oldAnsattNr)
					};

				// The bound values and their order match the placeholders in the statement above.
				if(transaction == null)
					dr = dh.ExecuteReader(CommandType.Text,	sql, dataParams);
				else
					dr = dh.ExecuteReader(transaction, CommandType.Text,	sql, dataParams);

			}
			finally
			{
				if(dr != null)
					dr.Close();
			}

			Log.TraceExit();

		}

		/// <summary>
		/// Change all references to oldAnsattNr with newAnsattNr in Stemplinger
		/// <paramref name="oldAnsattNr"/>
		/// <paramref name="newAnsattNr"/>
		/// <paramref name="transaction"></paramref>
		///</summary>
		public void ChangeEmployeeIDInStemplinger(long oldAnsattNr, long newAnsattNr, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[]{oldAnsattNr, newAnsattNr, transaction});

			IDataReader dr = null;

			IDataHelper dh = DataHelper.GetDataHelperObject();

			// Stemplinger is renumbered in place; rows under any other number are not touched.
			string sql = "update Stemplinger set ansatt_nr = " + DataHelper.GetParameterName("newAnsattNr") +
				" where ansatt_nr = " + DataHelper.GetParameterName("oldAnsattNr");
			try
			{

				IDataParameter[] dataParams = new IDataParameter[] 
					{ 
						DataHelper.GetParameter("newAnsattNr", newAnsattNr),
						DataHelper.GetParameter("oldAnsattNr", oldAnsattNr)
					};

				// Any exception from either overload leaves through the finally block without
				// reaching TraceExit.
				if(transaction == null)
					dr = dh.ExecuteReader(CommandType.Text,	sql, dataParams);
				else
					dr = dh.ExecuteReader(transaction, CommandType.Text,	sql, dataParams);

			}
			finally
			{
				if(dr != null)
					dr.Close();
			}

			Log.TraceExit();

		}

		/// <summary>
		/// Change all references to oldAnsattNr with newAnsattNr in TeamKnytting
		/// <paramref name="oldAnsattNr"/>
		/// <paramref name="newAnsattNr"/>
		/// <paramref name="transaction"></paramref>
		///</summary>
		public void ChangeEmployeeIDInTeamKnytting(long oldAnsattNr, long newAnsattNr, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[]{oldAnsattNr, newAnsattNr, transaction});

			IDataReader dr = null;

			IDataHelper dh = DataHelper.GetDataHelperObject();

			// TeamKnytting rows move to the new number through the plain ansatt_nr column.
			string sql = "update TeamKnytting set ansatt_nr = " + DataHelper.GetParameterName("newAnsattNr") +
				" where ansatt_nr = " + DataHelper.GetParameterName("oldAnsattNr");
			try
			{

				IDataParameter[] dataParams = new IDataParameter[] 
					{ 
						DataHelper.GetParameter("newAnsattNr", newAnsattNr),
						DataHelper.GetParameter("oldAnsattNr", oldAnsattNr)
					};

				// The transaction is passed through unchanged; this method neither commits nor
				// rolls it back.
				if(transaction == null)
					dr = dh.ExecuteReader(CommandType.Text,	sql, dataParams);
				else
					dr = dh.ExecuteReader(transaction, CommandType.Text,	sql, dataParams);

			}
			finally
			{
				if(dr != null)
					dr.Close();
			}

			Log.TraceExit();

		}

		/// <summary>
		/// Change all references to oldAnsattNr with newAnsattNr in Webber
		/// <paramref name="oldAnsattNr"/>
		/// <paramref name="newAnsattNr"/>
		/// <paramref name="transaction"></paramref>
		///</summary>
		public void ChangeEmployeeIDInWebber(long oldAnsattNr, long newAnsattNr, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[]{oldAnsattNr, newAnsattNr, transaction});

			IDataReader dr = null;

			IDataHelper dh = DataHelper.GetDataHelperObject();

			// Webber is updated with the same pattern; the result of the update is not returned to
			// the caller.
			string sql = "update Webber set ansatt_nr = " + DataHelper.GetParameterName("newAnsattNr") +
				" where ansatt_nr = " + DataHelper.GetParameterName("oldAnsattNr");
			try
			{

				IDataParameter[] dataParams = new IDataParameter[] 
					{ 
						DataHelper.GetParameter("newAnsattNr", newAnsattNr),
						DataHelper.GetParameter("oldAnsattNr", oldAnsattNr)
					};

				// Same two-way dispatch as the other update methods.
				if(transaction == null)
					dr = dh.ExecuteReader(CommandType.Text,	sql, dataParams);
				else
					dr = dh.ExecuteReader(transaction, CommandType.Text,	sql, dataParams);

			}
			finally
			{
				if(dr != null)
					dr.Close();
			}

			Log.TraceExit();

		}

		/// <summary>
		/// Change all references to oldAnsattNr with newAnsattNr in Ansatt_ksted
		/// <paramref name="oldAnsattNr"/>
		/// <paramref name="newAnsattNr"/>
		/// <paramref name="transaction"></paramref>
		///</summary>
		public void ChangeEmployeeIDInAnsattKsted(long oldAnsattNr, long newAnsattNr, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[]{oldAnsattNr, newAnsattNr, transaction});

			IDataReader dr = null;

			IDataHelper dh = DataHelper.GetDataHelperObject();

			// ansatt_kasted rows are renumbered by the same SET/WHERE pair on ansatt_nr.
			string sql = "update ansatt_ksted set ansatt_nr = " + DataHelper.GetParameterName("newAnsattNr") +
				" where ansatt_nr = " + DataHelper.GetParameterName("oldAnsattNr");
			try
			{

				IDataParameter[] dataParams = new IDataParameter[] 
				{ 
					DataHelper.GetParameter("newAnsattNr", newAnsattNr),
					DataHelper.GetParameter("oldAnsattNr", oldAnsattNr)
				};

				// Runs standalone when no transaction is given; otherwise it runs within the
				// caller's transaction.
				if(transaction == null)
					dr = dh.ExecuteReader(CommandType.Text,	sql, dataParams);
				else
					dr = dh.ExecuteReader(transaction, CommandType.Text,	sql, dataParams);

			}
			finally
			{
				if(dr != null)
					dr.Close();
			}

			Log.TraceExit();

		}

		/// <summary>
		/// Change all references to oldAnsattNr with newAnsattNr in AnsattFravaerBehandlingspunkt
		/// <paramref name="oldAnsattNr"/>
		/// <paramref name="newAnsattNr"/>
		/// <paramref name="transaction"></paramref>
		///</summary>
		public void ChangeEmployeeIDInAnsattFravaerBehandlingspunkt(long oldAnsattNr, long newAnsattNr, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[]{oldAnsattNr, newAnsattNr, transaction});

			IDataReader dr = null;

			IDataHelper dh = DataHelper.GetDataHelperObject();

			// AnsattFravaerBehandlingspunkt rows for the old number move to the new one; no rows
			// matching is not an error.
			string sql = "update AnsattFravaerBehandlingspunkt set ansatt_nr = " + DataHelper.GetParameterName("newAnsattNr") +
				" where ansatt_nr = " + DataHelper.GetParameterName("oldAnsattNr");
			try
			{

				IDataParameter[] dataParams = new IDataParameter[] 
					{ 
						DataHelper.GetParameter("newAnsattNr", newAnsattNr),
						DataHelper.GetParameter("oldAnsattNr", oldAnsattNr)
					};

				// Dispatch and reader handling are the same as in every other ExecuteReader-based
				// method here.
				if(transaction == null)
					dr = dh.ExecuteReader(CommandType.Text,	sql, dataParams);
				else
					dr = dh.ExecuteReader(transaction, CommandType.Text,	sql, dataParams);

			}
			finally
			{
				if(dr != null)
					dr.Close();
			}

			// Logged only after the update returns normally.
			Log.TraceExit();

		}


		#endregion

		#region Public Properties
		#endregion

	}
}
