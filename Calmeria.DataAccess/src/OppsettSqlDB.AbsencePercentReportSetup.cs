/*
 * Reads, creates, updates and deletes absence percent report setups and the category selections
 * stored for each setup column, sending SQL text with named parameters through the data helper.
 * Each public method takes a transaction helper and runs its statement inside that transaction
 * when one is given, otherwise without one. SaveAbsencePercentReportSetup chooses insert or update
 * from the cargo's IsNew flag. GetAbsencePercentReportSetupData loads one setup and then fills its
 * five category lists by querying column numbers 1 to 5. Database errors are rethrown wrapped in
 * the library's exception types, and readers are closed in finally blocks.
 */
using System;
using System.Data;
using System.Data.Common;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Konfigurasjon;
using Calmeria.DataAccess.Konfigurasjon;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;

namespace Calmeria.DataAccess
{
	/// <summary>
	/// Datatilgang mot database.
	/// </summary>
	public partial class OppsettSqlDB : AbstractDataAccess
	{
		/// <summary>
		/// Static tracing logger shared by every instance of the partial class. Each method logs
		/// entry with its arguments and exit with its result; when an exception leaves a method,
		/// its exit trace is never written.
		/// </summary>
		private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(OppsettSqlDB));

		#region AbsencePercentReportSetup

		/// <summary>
		/// Henter lista med AbsencePercentReportSetup.
		/// </summary>
		/// <param name="transaction">Transaksjonshjelper.</param>
		/// <returns>Lista med fraværsetup-data.</returns>
		public AbsencePercentReportSetupList ListAbsencePercentReportSetup(ITransactionHelper transaction)
		{
			Log.TraceEntry(transaction);

			var setups = new AbsencePercentReportSetupList();

			IDataReader reader = null;
			IDataHelper helper = DataHelper.GetDataHelperObject();
			// Sorting by Name is the only ordering applied. The rows are then added to a
			// collection keyed by SetupId, so any further ordering depends on that collection
			// type.
			const string sql = "SELECT SetupId,Name,ReportName,HeaderColumn1,HeaderColumn2,HeaderColumn3,HeaderColumn4,UserId,CanBeUsedByOthers,LatestChangedDate,LatestChangedBy "
							   + "FROM AbsencePercentReportSetup ORDER BY Name";
			try
			{
				// With a null transaction the helper runs the query on its own; otherwise the
				// query joins the caller's transaction, so it sees that transaction's uncommitted
				// changes.
				reader = transaction == null ? helper.ExecuteReader(CommandType.Text, sql) : helper.ExecuteReader(transaction, CommandType.Text, sql);
				while (reader.Read())
				{
					var oar = new AbsencePercentReportSetupReader(reader);
					var a = new AbsencePercentReportSetupCargo(oar.SetupId, oar.Name, oar.ReportName, oar.HeaderColumn1, oar.HeaderColumn2,
															   oar.HeaderColumn3, oar.HeaderColumn4, oar.UserId, oar.CanBeUsedByOthers, oar.LatestChangedDate, oar.LatestChangedBy);
					// Each row becomes a cargo keyed by its SetupId. An empty table yields an
					// empty, non-null list.
					setups.Add(oar.SetupId, a);
				}
			}
			catch (DbException ex)
			{
				// Only DbException is wrapped here. Any other exception, for example one thrown
				// while building a cargo, propagates unchanged.
				throw new CouldNotFetchDataException("ListAbsencePercentRerportSetupCargo failed: ", ex);
			}
			finally
			{
				// The reader is still null when ExecuteReader itself threw, so the check keeps the
				// finally block from masking the original exception with a NullReferenceException.
				if (reader != null)
					reader.Close();
			}

			Log.TraceExit(setups);
			return setups;
		}

		/// <summary>
		/// Hent absence report setup med valgt id
		/// </summary>
		/// <param name="setupId">OppsettId</param>
		/// <param name="transaction">Transaksjonshjelper.</param>
		/// <returns>Oppsettet med valgt id, eller null om det ikke finnes.</returns>
		private AbsencePercentReportSetupCargo GetAbsencePercentReportSetup(int setupId, ITransactionHelper transaction)
		{
			Log.TraceEntry(setupId, transaction);

			IDataReader reader = null;
			IDataHelper helper = DataHelper.GetDataHelperObject();
			AbsencePercentReportSetupCargo aprsCargo = null;

			// The id is bound as a parameter named setupId; GetParameterName supplies the
			// placeholder text for that name, so the value itself is never put into the SQL
			// string.
			string sql = "SELECT SetupId,Name,ReportName,HeaderColumn1,HeaderColumn2,HeaderColumn3,HeaderColumn4,UserId,CanBeUsedByOthers,LatestChangedDate,LatestChangedBy FROM AbsencePercentReportSetup "
						 + "WHERE SetupId=" + DataHelper.GetParameterName("setupId");

			try
			{

				IDataParameter[] parms = new[] { DataHelper.GetParameter("setupId", setupId) };
				if (transaction == null)
					reader = helper.ExecuteReader(CommandType.Text, sql, parms);
				else
					reader = helper.ExecuteReader(transaction, CommandType.Text, sql, parms);

				// Only the first row is read. Since SetupId is in the WHERE clause, no row means
				// no setup has this id, and aprsCargo stays null for the caller.
				if (reader.Read())
				{
					var oar = new AbsencePercentReportSetupReader(reader);
					// The requested setupId is passed instead of reading it back from the reader;
					// the WHERE clause makes the two equal.
					aprsCargo = new AbsencePercentReportSetupCargo(setupId, oar.Name, oar.ReportName, oar.HeaderColumn1, oar.HeaderColumn2,
																   oar.HeaderColumn3, oar.HeaderColumn4, oar.UserId, oar.CanBeUsedByOthers, oar.LatestChangedDate, oar.LatestChangedBy);
				}
			}
			catch (Exception ex)
			{
				// Every exception, not only DbException, is rewrapped here with the requested id
				// in the message.
				throw new SupportLibrary.Exceptions.SystemException("Feil oppsto under henting av oppsettdata med ID=" + setupId, ex);
			}
			finally
			{
				if (reader != null)
					reader.Close();
			}

			Log.TraceExit(aprsCargo);
			return aprsCargo;
		}

		/// <summary>
		/// Sletter fraværsetup med gitt id
		/// </summary>
		/// <param name="setupId">Id som skal slettes.</param>
		/// <param name="transaction">Transaksjonshjelper.</param>
		public void DeleteAbsenceReportSetup(int setupId, ITransactionHelper transaction)
		{
			Log.TraceEntry(setupId, transaction);

			IDataHelper helper = DataHelper.GetDataHelperObject();

			// This statement removes only the setup row; rows for this setup in
			// AbsencePercentRepCategories are not touched by it.
			string sql = "DELETE FROM AbsencePercentReportSetup WHERE SetupId=" + DataHelper.GetParameterName("setupId");
			try
			{
				var parms = new[] { DataHelper.GetParameter("setupId", setupId) };
				if (transaction == null)
					helper.ExecuteNonQuery(CommandType.Text, sql, parms);
				else
					helper.ExecuteNonQuery(transaction, CommandType.Text, sql, parms);
			}
			catch (DbException ex)
			{
				throw new CouldNotDeleteDataException("Could not delete from AbsencePercentReportSetup: SetupId=" + setupId, ex);
			}

			Log.TraceExit();
		}

		/// <summary>
		/// Oppdaterer absence report setup
		/// </summary>
		/// <param name="aprsCargo">OppsettCargo med den informasjon som skal oppdateres.</param>
		/// <param name="transaction">Transaksjonshjelper.</param>
		private void UpdateAbsenceReportSetup(AbsencePercentReportSetupCargo aprsCargo, ITransactionHelper transaction)
		{
			Log.TraceEntry(aprsCargo, transaction);

			int rowCount;

			// Every column except SetupId is overwritten, so the cargo must carry the complete
			// row, not just the changed fields.
			string sql = "UPDATE AbsencePercentReportSetup SET " +
							   "Name=" + DataHelper.GetParameterName("Navn1") + ",UserId=" + DataHelper.GetParameterName("BrukerId1") + ",LatestChangedDate=" + DataHelper.GetParameterName("Now1") +
							   ",CanBeUsedByOthers=" + DataHelper.GetParameterName("CanBeUsedByOthers1") + ",ReportName=" + DataHelper.GetParameterName("ReportName1") +
							   ",HeaderColumn1=" + DataHelper.GetParameterName("HeaderColumn2") + ",HeaderColumn2=" + DataHelper.GetParameterName("HeaderColumn3") + ",HeaderColumn3=" + DataHelper.GetParameterName("HeaderColumn4") +
							   ",HeaderColumn4=" + DataHelper.GetParameterName("HeaderColumn6") + ",LatestChangedBy=" + DataHelper.GetParameterName("LatestChangedBy1") +
							   " WHERE SetupId=" + DataHelper.GetParameterName("OppsettId");
			try
			{
				IDataHelper helper = DataHelper.GetDataHelperObject();
				// The change time is taken from DateTime.Now at save time, so any
				// LatestChangedDate already on the cargo is not written. CanBeUsedByOthers is
				// stored as an integer through Bool2Int, and string fields go through
				// EmptyString2Null.
				IDataParameter[] parms = new[]
											{
												DataHelper.GetParameter("Navn1", DataHelper.EmptyString2Null(aprsCargo.Navn)),
												DataHelper.GetParameter("BrukerId1", DataHelper.EmptyString2Null(aprsCargo.BrukerId)),
												DataHelper.GetParameter("Now1", DataHelper.DateTime2dbDateTimeFormat(DateTime.Now)),
												DataHelper.GetParameter("CanBeUsedByOthers1", DataHelper.Bool2Int(aprsCargo.CanBeUsedByOthers)),
												DataHelper.GetParameter("ReportName1", DataHelper.EmptyString2Null(aprsCargo.ReportName)),
												DataHelper.GetParameter("HeaderColumn2", DataHelper.EmptyString2Null(aprsCargo.HeaderColumn1)),
												DataHelper.GetParameter("HeaderColumn3", DataHelper.EmptyString2Null(aprsCargo.HeaderColumn2)),
												DataHelper.GetParameter("HeaderColumn4", DataHelper.EmptyString2Null(aprsCargo.HeaderColumn3)),
												DataHelper.GetParameter("HeaderColumn6", DataHelper.EmptyString2Null(aprsCargo.HeaderColumn5)),
												DataHelper.GetParameter("LatestChangedBy1", DataHelper.EmptyString2Null(aprsCargo.LatestChangedBy)),
												DataHelper.GetParameter("OppsettId", aprsCargo.OppsettId)
											};

				// rowCount holds the number of rows the UPDATE matched; the catch block always
				// throws, so rowCount is assigned whenever execution reaches the check below.
				if (transaction == null)
					rowCount = helper.ExecuteNonQuery(CommandType.Text, sql, parms);
				else
					rowCount = helper.ExecuteNonQuery(transaction, CommandType.Text, sql, parms);
			}
			catch (DbException ex)
			{
				throw new CouldNotSaveDataException("Update AbsencePercentReportSetup failed: SetupId=" + aprsCargo.OppsettId, ex);
			}

			// A count of zero means no row has this OppsettId. The update is then reported as a
			// failed save instead of being ignored.
			if (rowCount == 0)
				throw new CouldNotSaveDataException("Update AbsencePercentReportSetup failed: SetupI=" + aprsCargo.OppsettId);

			Log.TraceExit();
		}

		/// <summary>
		/// Legger til ny AbsencePercentReportSetupCargo
		/// </summary>
		/// <param name="aprsCargo">PercentReportSetupCargo med den informasjonen som skal legges til.</param>
		/// <param name="transaction">Transaksjonshjelper.</param>
		/// <returns>Return SetupId for den nye obj.</returns>
		private int InsertNewAbsencePercentReportSetup(AbsencePercentReportSetupCargo aprsCargo, ITransactionHelper transaction)
		{
			Log.TraceEntry(aprsCargo, transaction);

			int newId;
			// The INSERT and a SELECT that assigns SCOPE_IDENTITY() to the Seq parameter are sent
			// as one batch. SCOPE_IDENTITY() returns the identity created by this insert, not one
			// created by another session or by a trigger.
			string sql =
				"INSERT INTO AbsencePercentReportSetup (Name,UserId,LatestChangedDate,CanBeUsedByOthers" +
				",ReportName,HeaderColumn1,HeaderColumn2,HeaderColumn3,HeaderColumn4,LatestChangedBy) " +
				"     VALUES (" + DataHelper.GetParameterName("Navn") + "," + DataHelper.GetParameterName("BrukerId") + "," + DataHelper.GetParameterName("Now") + "," +
				DataHelper.GetParameterName("CanBeUsedByOthers") + "," + DataHelper.GetParameterName("ReportName") + "," + DataHelper.GetParameterName("HeaderColumn1") + "," +
				DataHelper.GetParameterName("HeaderColumn2") + "," + DataHelper.GetParameterName("HeaderColumn3") + "," + DataHelper.GetParameterName("HeaderColumn5") + "," + DataHelper.GetParameterName("LatestChangedBy") + ")"
				+ " SELECT " + DataHelper.GetParameterName("Seq") + " = SCOPE_IDENTITY()";
			try
			{
				IDataHelper helper = DataHelper.GetDataHelperObject();
                // Seq is declared InputOutput, so the identity assigned by the batch can be read
                // back from the parameter after execution.
                IDataParameter[] parms = new[]
											 {
												DataHelper.GetParameter("Navn", DataHelper.EmptyString2Null(aprsCargo.Navn)),
												DataHelper.GetParameter("BrukerId", DataHelper.EmptyString2Null(aprsCargo.BrukerId)),
												DataHelper.GetParameter("Now", DataHelper.DateTime2dbDateTimeFormat(DateTime.Now)),
												DataHelper.GetParameter("CanBeUsedByOthers", DataHelper.Bool2Int(aprsCargo.CanBeUsedByOthers)),
												DataHelper.GetParameter("ReportName", DataHelper.EmptyString2Null(aprsCargo.ReportName)),
												DataHelper.GetParameter("HeaderColumn1", DataHelper.EmptyString2Null(aprsCargo.HeaderColumn1)),
												DataHelper.GetParameter("HeaderColumn2", DataHelper.EmptyString2Null(aprsCargo.HeaderColumn2)),
												DataHelper.GetParameter("HeaderColumn3", DataHelper.EmptyString2Null(aprsCargo.HeaderColumn3)),
												DataHelper.GetParameter("HeaderColumn5", DataHelper.EmptyString2Null(aprsCargo.HeaderColumn5)),
												DataHelper.GetParameter("LatestChangedBy", DataHelper.EmptyString2Null(aprsCargo.LatestChangedBy)),
												DataHelper.GetParameter("Seq", GeneralDbType.Int, 8, ParameterDirection.InputOutput, false, 0, 0, "FravaerOppsett_Seq.currval", DataRowVersion.Current, -1)
											 };
				// The value returned by ExecuteScalar is discarded; the new id is read from the
				// Seq parameter below.
				if (transaction == null)
					helper.ExecuteScalar(CommandType.Text, sql, parms);
				else
					helper.ExecuteScalar(transaction, CommandType.Text, sql, parms);

                // This reads Seq by position, so Seq has to stay the last element of parms.
                newId = (int)parms[parms.Length - 1].Value;
			}
			catch (Exception ex)
			{
				// Any exception is rewrapped as CouldNotSaveDataException, including a failed cast
				// of the Seq value to int.
				throw new CouldNotSaveDataException("Lagre FraværOppsett feilet: OppsettId=" + aprsCargo.OppsettId, ex);
			}
			Log.TraceExit(newId);
			return newId;
		}

		/// <summary>
		/// Oppretter ny eller oppdaterer eksisterende fraværsetup-data.
		/// </summary>
		/// <param name="aprsCargo">Fraværsetup-cargoen som skal legges til eller oppdateres.</param>
		/// <param name="transaction">Transaksjonshjelper.</param>
		/// <returns>Id til oppsettet.</returns>
		public int SaveAbsencePercentReportSetup(AbsencePercentReportSetupCargo aprsCargo, ITransactionHelper transaction)
		{
			Log.TraceEntry(aprsCargo, transaction);

			int returnVal;
			// IsNew selects the path. A new setup is inserted and the generated id is returned; an
			// existing setup is updated by OppsettId and that id is returned unchanged. The
			// cargo's category lists are not saved by either path; they go through
			// SaveAbsencePercentReportCategories.
			if (aprsCargo.IsNew)
			{
				returnVal = InsertNewAbsencePercentReportSetup(aprsCargo, transaction);
			}
			else
			{
				UpdateAbsenceReportSetup(aprsCargo, transaction);
				returnVal = aprsCargo.OppsettId;
			}
			Log.TraceExit();
			return returnVal;
		}

		#endregion AbsencePercentReportSetup

		#region AbsencePercentRepCategories

		/// <summary>
		/// Slett de valgte kategoriene fra ett valgt oppsett.
		/// </summary>
		/// <param name="setupId">Id som skal slettes.</param>
		/// <param name="columnNo">Kolonne nr.</param>
		/// <param name="transaction">The transaction.</param>
		public void DeleteAbsencePercentReportSetupCategories(int setupId, int columnNo, ITransactionHelper transaction)
		{
			Log.TraceEntry(setupId, columnNo, transaction);

			var helper = DataHelper.GetDataHelperObject();

			// Removes the selections for one column of one setup only. A caller can replace a
			// column's selection by calling this and then calling
			// SaveAbsencePercentReportCategories once per category.
			string sql = "DELETE FROM AbsencePercentRepCategories WHERE SetupId=" + DataHelper.GetParameterName("setupId")
							   + " AND ColumnNo=" + DataHelper.GetParameterName("columnNo");
			try
			{
				var parms = new[] { DataHelper.GetParameter("setupId", setupId), DataHelper.GetParameter("columnNo", columnNo) };
				if (transaction == null)
					helper.ExecuteNonQuery(CommandType.Text, sql, parms);
				else
					helper.ExecuteNonQuery(transaction, CommandType.Text, sql, parms);
			}
			catch (Exception ex)
			{
				// Every exception, not only DbException, is rewrapped here; the message gives the
				// setup id but not the column.
				throw new CouldNotDeleteDataException("Failed when deleting categories for Absence percent report setup:" + setupId, ex);
			}

			Log.TraceExit();
		}

		/// <summary>
		/// Henter lista med AbsenceReportCategoriesList.
		/// </summary>
		/// <param name="setupId">id som skal hentes.</param>
		/// <param name="columnNo">The column no.</param>
		/// <param name="transaction">Transaksjonshjelper.</param>
		/// <returns>Kategori-data med oppsettId.</returns>
		public SetupCategorySelectionCargoList ListAbsencePercentRepCategories(int setupId, int columnNo, ITransactionHelper transaction)
		{
			Log.TraceEntry(setupId, columnNo, transaction);

			var lhfcList = new SetupCategorySelectionCargoList();

			IDataReader reader = null;
			var helper = DataHelper.GetDataHelperObject();
			// The columns are aliased, so the reader sees OppsettId, KolonneNr and KategoriNr
			// instead of the table's own column names.
			string sql = "SELECT SetupId AS OppsettId,ColumnNo AS KolonneNr,CategoryId AS KategoriNr FROM "
				+ "AbsencePercentRepCategories WHERE SetupId=" + DataHelper.GetParameterName("setupId")
				+ " AND ColumnNo=" + DataHelper.GetParameterName("columnNo");
			try
			{
				var parms = new[] { DataHelper.GetParameter("setupId", setupId), DataHelper.GetParameter("columnNo", columnNo) };
				reader = transaction == null ? helper.ExecuteReader(CommandType.Text, sql, parms)
							 : helper.ExecuteReader(transaction, CommandType.Text, sql, parms);

				while (reader.Read())
				{
					var hfcr = new SetupCategorySelectionCargoReader(reader);
					SetupCategorySelectionCargo hfc = new SetupCategorySelectionCargo(hfcr.SetupId, hfcr.ColumnNo, hfcr.CategoryId);
					// The WHERE clause fixes the setup and the column, so within one call the list
					// is keyed by CategoryId alone.
					lhfcList.Add(hfc.CategoryId, hfc);
				}
			}
			catch (Exception ex)
			{
				// An empty result is not an error; the list is simply returned empty.
				throw new CouldNotFetchDataException("Failed when fetching ListAbsenceReportCategoriesList: SetupId= " + setupId, ex);
			}
			finally
			{
				if (reader != null)
					reader.Close();
			}

			Log.TraceExit(lhfcList);
			return lhfcList;
		}

		/// <summary>
		/// Lagre ei valgt kategori.
		/// </summary>
		/// <param name="setupId">Rapport id som skal hentes.</param>
		/// <param name="columnNo">Kolonne nr.</param>
		/// <param name="transaction">Transaksjonshjelper.</param>
		/// <param name="categoryId">The category id.</param>
		public void SaveAbsencePercentReportCategories(int setupId, int columnNo, int categoryId, ITransactionHelper transaction)
		{
			Log.TraceEntry(setupId, columnNo, categoryId, transaction);

			// Each call inserts one row for one category. Saving a whole column therefore takes
			// one call per category.
			string sql = "INSERT INTO AbsencePercentRepCategories (SetupId,ColumnNo,CategoryId) VALUES ("
							   + DataHelper.GetParameterName("setupId") + "," + DataHelper.GetParameterName("columnNo") + "," + DataHelper.GetParameterName("categoryId") + ")";

			try
			{
				// Each of the three ids is passed through IntMin2inull before it is bound as a
				// parameter.
				var helper = DataHelper.GetDataHelperObject();
				var parms = new[]
								{
									DataHelper.GetParameter("setupId", DataHelper.IntMin2inull(setupId)),
									DataHelper.GetParameter("columnNo", DataHelper.IntMin2inull(columnNo)),
									DataHelper.GetParameter("categoryId", DataHelper.IntMin2inull(categoryId))
								};

				if (transaction == null)
					helper.ExecuteNonQuery(CommandType.Text, sql, parms);
				else
					helper.ExecuteNonQuery(transaction, CommandType.Text, sql, parms);
			}
			catch (Exception ex)
			{
				throw new CouldNotSaveDataException("Save Absence Percent report categories failed. SetupId: " + setupId, ex);
			}

			Log.TraceExit();
		}

		/// <summary>
		/// Return a complete object for edit/insert
		/// </summary>
		/// <param name="setupId">The setup id.</param>
		/// <param name="transaction">Transaksjonshjelper.</param>
		/// <returns>Return a complete object for edit/insert</returns>
		public AbsencePercentReportSetupCargo GetAbsencePercentReportSetupData(int setupId, ITransactionHelper transaction)
		{
			Log.TraceEntry(setupId, transaction);

			// When no setup has this id, null is returned.
			AbsencePercentReportSetupCargo rCargo = GetAbsencePercentReportSetup(setupId, transaction);
			// An unknown id returns null straight away, and none of the category queries run.
			if (rCargo == null)
			{
				Log.TraceExit(rCargo);
				return null;
			}
			// Column numbers map to the cargo's lists as follows: 1 to 3 are CategoriesList1 to
			// CategoriesList3, 4 is NotIncludedList and 5 is WorkHoursList. Every query uses the
			// same transaction, so all five lists come from one consistent view when a transaction
			// is given.
			SetupCategorySelectionCargoList categoriesList1 = ListAbsencePercentRepCategories(setupId, 1, transaction);
			rCargo.CategoriesList1 = categoriesList1;
			SetupCategorySelectionCargoList categoriesList2 = ListAbsencePercentRepCategories(setupId, 2, transaction);
			rCargo.CategoriesList2 = categoriesList2;
			SetupCategorySelectionCargoList categoriesList3 = ListAbsencePercentRepCategories(setupId, 3, transaction);
			rCargo.CategoriesList3 = categoriesList3;
			SetupCategorySelectionCargoList notIncludedList = ListAbsencePercentRepCategories(setupId, 4, transaction);
			rCargo.NotIncludedList = notIncludedList;
			SetupCategorySelectionCargoList workHoursList = ListAbsencePercentRepCategories(setupId, 5, transaction);
			rCargo.WorkHoursList = workHoursList;

			Log.TraceExit(rCargo);
			return rCargo;
		}

		#endregion AbsencePercentRepCategories
	}
}
