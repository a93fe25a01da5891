/*
 * Reads, inserts and updates rows of exp_project_allocation_day. Each method builds parameterized
 * SQL, binds its values with DataHelper and runs the command through a freshly obtained
 * IDataHelper. A command runs on its own, or inside the caller's ITransactionHelper when one is
 * given. Reads go through ProjectAllocationDayExportDataReader, which maps the selected columns to
 * typed properties. Database errors come back wrapped in the library's fetch or save exceptions.
 */
using System.Data;
using System.Data.Common;
using Calmeria.Cargo.Integration.Export;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using DataHelper = SupportLibrary.Data.DataHelper;

namespace Calmeria.DataAccess.Integration
{
	/// <summary> Interacts with the ProjectAllocationExportDay table in the SQLDB.</summary>
	public class ProjectAllocationDayExportSqlDB : AbstractDataAccess
	{
		#region Fields
		private static readonly ITraceLog Log =
			LogHelper.GetTraceLogger(typeof(ProjectAllocationDayExportSqlDB));

		#endregion

		#region Constructor

		/// <summary> Class constructor for objects of the type <see cref="ProjectAllocationDayExportSqlDB"/>.</summary>
		public ProjectAllocationDayExportSqlDB()
		{
			// The constructor holds no connection or state; every method obtains its own
			// IDataHelper.
			Log.TraceEntry();

			Log.TraceExit();
		}

		#endregion

		#region Methods

		/// <summary> Get Projects allocated per day by expInfoId.</summary>
		/// <param name="expInfoId"></param>
		/// <param name="transaction"></param>
		/// <returns>ProjectAllocationDayExportCargo object</returns>
		public ProjectAllocationDayExportCargo GetProjectAllocationDayExportByExpInfoId(long expInfoId, ITransactionHelper transaction)
		{
			Log.TraceEntry(expInfoId, transaction);

			ProjectAllocationDayExportCargo retVal;
			IDataReader reader = null;
			IDataHelper dh = DataHelper.GetDataHelperObject();

			// Only the placeholder name is concatenated into the SQL; the id itself travels in the
			// parameter built below under the same name.
			string sql = "SELECT id,position_id,day_state,project_allocation_date,exp_info_id" +
							" FROM exp_project_allocation_day WHERE exp_info_id=" + DataHelper.GetParameterName("expInfoId");

			try
			{
				string cmdText = sql;
				IDataParameter[] param = { DataHelper.GetParameter("expInfoId", expInfoId) };

				// With no transaction the command runs on its own; otherwise it joins the caller's
				// transaction and is subject to that transaction's commit or rollback.
				if (transaction == null)
				{
					reader = dh.ExecuteReader(CommandType.Text, cmdText, param);
				}
				else
				{
					reader = dh.ExecuteReader(transaction, CommandType.Text, cmdText, param);
				}

				var dr = new ProjectAllocationDayExportDataReader(reader);

				// Only the first row becomes a cargo. The query has no ORDER BY, so when several
				// rows share expInfoId, the database decides which one comes first.
				if (reader.Read())
				{
					retVal = new ProjectAllocationDayExportCargo(dr.Id, dr.PositionId, dr.DayState, dr.ProjectAllocationDate, dr.ExpInfoId);
				}
				else
				{
					// A missing row raises DataNotFoundException instead of returning null; the
					// finally block still closes the reader.
					throw new DataNotFoundException("No ExportProjectAllocationdayCargo found with this export info id. ExportInfoId = " + expInfoId);
				}
			}
			catch (DbException exception)
			{
				throw new CouldNotFetchDataException(
					"Error occurred while getting the exported project allocation day data list", exception);
			}
			finally
			{
				// reader stays null when ExecuteReader throws, so this guard avoids a
				// NullReferenceException inside finally.
				if (reader != null)
				{
					reader.Close();
				}
			}

			Log.TraceExit(retVal);

			return retVal;
		}

		/// <summary> Saves the export result of projects allocated per day.</summary>
		/// <param name="cargo">ExportProjectAllocationDay containing the data to save.</param>
		/// <param name="transaction">The transaction.</param>
		public void SaveProjectAllocationDayExportData(ProjectAllocationDayExportCargo cargo, ITransactionHelper transaction)
		{
			Log.TraceEntry(cargo, transaction);

			IDataHelper dh = DataHelper.GetDataHelperObject();
            int rowsAffected;

			// id is not in the column list, so this insert leaves it to the database; the
			// DayStatus parameter fills the day_state column.
			string sql = "INSERT INTO exp_project_allocation_day"
							+ " (position_id,day_state,project_allocation_date,exp_info_id)"
							+ " VALUES (" + DataHelper.GetParameterName("PositionId")
							+ "," + DataHelper.GetParameterName("DayStatus")
							+ "," + DataHelper.GetParameterName("ProjectAllocationDate")
							+ "," + DataHelper.GetParameterName("ExpInfoId") + ")";

			try
			{
				// DayStatus and the date go through DataHelper converters before binding, while
				// PositionId and ExpInfoId are bound unchanged.
				IDataParameter[] parameters =
				{
					DataHelper.GetParameter("PositionId", cargo.PositionId),
					DataHelper.GetParameter("DayStatus", DataHelper.IntMin2inull(cargo.DayStatus)),
					DataHelper.GetParameter("ProjectAllocationDate", DataHelper.EmptyDateTime2Null(cargo.ProjectAllocationDate)),
					DataHelper.GetParameter("ExpInfoId", cargo.ExpInfoId)
				};

				if (transaction == null)
				{
					rowsAffected = dh.ExecuteNonQuery(CommandType.Text, sql, parameters);
				}
				else
				{
					rowsAffected = dh.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
				}
			}
			catch (DbException exception)
			{
				throw new CouldNotSaveDataException("Failed to save exportProjectAllocationDay data.", exception);
			}

			// A zero row count without any database error is also reported as
			// CouldNotSaveDataException, here with no inner exception.
			if (rowsAffected == 0)
			{
				throw new CouldNotSaveDataException("Failed to save exportProjectAllocationDay data.");
			}

			Log.TraceExit();
		}

		/// <summary> Updates the export result of projects allocated per day. </summary>
		/// <param name="cargo">ExportProjectAllocationDay containing the data to save.</param>
		/// <param name="transaction">The transaction.</param>
		public void UpdateProjectAllocationDayExportData(ProjectAllocationDayExportCargo cargo, ITransactionHelper transaction)
		{
			Log.TraceEntry(cargo, transaction);

			int rowsAffected;
			// exp_info_id is not updated; the row is found by id, and only its position, day state
			// and date change.
			string sql = "UPDATE exp_project_allocation_day" +
							" SET position_id=" + DataHelper.GetParameterName("PositionId") +
							",day_state=" + DataHelper.GetParameterName("DayStatus") +
							",project_allocation_date=" + DataHelper.GetParameterName("ProjectAllocationDate") +
							" WHERE id=" + DataHelper.GetParameterName("Id");

			try
			{
				// As in the insert, DayStatus and the date go through converters; the Id goes
				// through DecimalMin2dcnull, unlike PositionId, which is bound unchanged.
				IDataParameter[] parameters =
				{
					DataHelper.GetParameter("PositionId", cargo.PositionId),
					DataHelper.GetParameter("DayStatus", DataHelper.IntMin2inull(cargo.DayStatus)),
					DataHelper.GetParameter("ProjectAllocationDate", DataHelper.EmptyDateTime2Null(cargo.ProjectAllocationDate)),
					DataHelper.GetParameter("Id", DataHelper.DecimalMin2dcnull(cargo.Id)),
				};

				IDataHelper dh = DataHelper.GetDataHelperObject();

				if (transaction == null)
				{
					rowsAffected = dh.ExecuteNonQuery(CommandType.Text, sql, parameters);
				}
				else
				{
					rowsAffected = dh.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
				}
			}
			catch (DbException exception)
			{

				// A database error here is raised as CouldNotFetchDataException, while the
				// zero-row case below raises CouldNotSaveDataException, so a caller must catch
				// both types.
				throw new CouldNotFetchDataException("Error while updating data into exp_project_allocation_day", exception);
			}

			if (rowsAffected == 0)
			{
				throw new CouldNotSaveDataException(
					string.Format("Failed to update export project allocation day data: id={0}", cargo.Id));
			}

			Log.TraceExit();
		}
        #endregion
    }
}
