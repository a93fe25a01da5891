/*
 * Reads and writes rows of the exp_project_allocation table for the project allocation export, and
 * maps each row to and from a ProjectAllocationExportCargo. The two read methods share one column
 * list and one row-mapping loop. In one the exp_info_id filter is optional; in the other it is
 * required. The save method inserts one cargo per call. Each method runs on the given
 * ITransactionHelper when one is passed, runs without one when it is null, and turns a DbException
 * into CouldNotFetchDataException or CouldNotSaveDataException.
 */
namespace Calmeria.DataAccess.Integration
{
	using System.Collections.Generic;
	using System.Data;
	using System.Data.Common;
	using Calmeria.Cargo.Integration.Export;
	using SupportLibrary.Data;
	using SupportLibrary.Exceptions;
	using SupportLibrary.Logging;

	/// <summary>
	/// SQL server data access class for managing project allocation export.
	/// </summary>
	public class ProjectAllocationExportSqlDB : AbstractDataAccess
	{
		/// <summary>
		/// Shared by all instances of the class and used here only for entry and exit tracing.
		/// </summary>
		private static readonly ITraceLog Log = SupportLibrary.Logging.LogHelper.GetTraceLogger(typeof(ProjectAllocationExportSqlDB));

		/// <summary>
		/// Initializes a new instance of the <see cref="ProjectAllocationExportSqlDB"/> class.
		/// </summary>
		public ProjectAllocationExportSqlDB()
		{
			Log.TraceEntry();
			Log.TraceExit();
		}

		/// <summary>
		/// Gets allocated hours export data by exportInfoId
		/// </summary>
		/// <param name="transaction">Instance of <see cref="ITransactionHelper"/>.</param>
		/// <param name="expInfoId">Export info id</param>
		/// <returns>The list of object's instances derived from <see cref="ProjectAllocationExportCargo"/>.</returns>
		public List<ProjectAllocationExportCargo> GetAllocatedHoursExportDataList(ITransactionHelper transaction, long? expInfoId = null)
		{
			Log.TraceEntry(transaction, expInfoId);

			// The list is returned as it stands, so a query that matches no rows yields an empty
			// list rather than null.
			List<ProjectAllocationExportCargo> projectAllocationExportCargoList = new List<ProjectAllocationExportCargo>();

			// Declared outside the try so the finally block can close it; it stays null if
			// ExecuteReader throws, which is why finally checks for null.
			IDataReader dataReader = null;

			IDataHelper helper = DataHelper.GetDataHelperObject();

			// WHERE 1=1 lets the optional exp_info_id filter be appended as a plain " and ..."
			// without checking whether a WHERE clause already exists.
			string sqlString =
				"SELECT id,position_id,[date],job_id,job_name,time_category,pfield1_id,pfield2_id,pfield3_id,pfield4_id,pfield5_id,allocated_hours,exp_info_id,description" +
				" FROM exp_project_allocation WHERE 1=1";

			try
			{
				string sql = sqlString;
				var parameterList = new List<IDataParameter>();
				// When expInfoId is null no filter is added and every row of the table is
				// returned; with expInfoId 42 the query ends "WHERE 1=1 and exp_info_id=" plus the
				// placeholder named expInfoId, bound to 42.
				if (expInfoId.HasValue)
				{
					// The placeholder and the parameter both take their name from
					// nameof(expInfoId), so renaming the argument keeps them matched.
					sql += " and exp_info_id=" + DataHelper.GetParameterName(nameof(expInfoId));
					parameterList.Add(DataHelper.GetParameter(nameof(expInfoId), expInfoId));
				}

				// With a null transaction the query runs outside any transaction; otherwise it
				// runs on the caller's transaction, which this method does not commit.
				if (transaction == null)
				{
					dataReader = helper.ExecuteReader(CommandType.Text, sql, parameterList.ToArray());
				}
				else
				{
					dataReader = helper.ExecuteReader(transaction, CommandType.Text, sql, parameterList.ToArray());
				}

				while (dataReader.Read())
				{
					// A new wrapper is built for each row, and its values are passed into the
					// cargo before the next Read moves the reader on.
					ProjectAllocationExportDataReader reader = new ProjectAllocationExportDataReader(dataReader);
					projectAllocationExportCargoList.Add(new ProjectAllocationExportCargo(reader.Id, reader.PositionId, reader.Date, reader.JobId, reader.JobName, reader.TimeCategory, reader.Pfield1Id, reader.Pfield2Id, reader.Pfield3Id, reader.Pfield4Id, reader.Pfield5Id, reader.AllocatedHours, reader.ExpInfoId, reader.Description));
				}
			}
			catch (DbException e)
			{
				// Only DbException is wrapped here; any other exception reaches the caller
				// unchanged.
				throw new CouldNotFetchDataException("Error occurred while getting the allocated hours export data list", e);
			}
			finally
			{
				// Closes the reader whether the loop finished or an exception was thrown.
				if (dataReader != null)
				{
					dataReader.Close();
				}
			}

			Log.TraceExit(projectAllocationExportCargoList);
			return projectAllocationExportCargoList;
		}

		/// <summary>
		/// Save allocated hours data.
		/// </summary>
		/// <param name="cargo">Instance of <see cref="ProjectAllocationExportCargo"/>.</param>
		/// <param name="transaction">Transaction helper.</param>
		public void SaveAllocatedHoursExportData(ProjectAllocationExportCargo cargo, ITransactionHelper transaction)
		{
			Log.TraceEntry(cargo, transaction);
			IDataHelper helper = DataHelper.GetDataHelperObject();
			int recordsAffected;

			// Each placeholder name must equal the name given to the matching GetParameter call
			// below; nameof(cargo.Date), for example, yields "Date", which matches the literal
			// "Date". The id column is not in the column list, so the insert supplies no value for
			// it.
			string sqlStatement =
				  "INSERT INTO exp_project_allocation (position_id,[date],job_id,job_name,time_category,pfield1_id,pfield2_id,pfield3_id,pfield4_id,pfield5_id,allocated_hours,exp_info_id,description)"
				  + " VALUES (" + DataHelper.GetParameterName("PositionId")
				  + "," + DataHelper.GetParameterName(nameof(cargo.Date))
				  + "," + DataHelper.GetParameterName(nameof(cargo.JobId))
				  + "," + DataHelper.GetParameterName(nameof(cargo.JobName))
				  + "," + DataHelper.GetParameterName(nameof(cargo.TimeCategory))
				  + "," + DataHelper.GetParameterName("Pfield1Id")
				  + "," + DataHelper.GetParameterName("Pfield2Id")
				  + "," + DataHelper.GetParameterName("Pfield3Id")
				  + "," + DataHelper.GetParameterName("Pfield4Id")
				  + "," + DataHelper.GetParameterName("Pfield5Id")
				  + "," + DataHelper.GetParameterName(nameof(cargo.AllocatedHours))
				  + "," + DataHelper.GetParameterName(nameof(cargo.ExpInfoId))
				  + "," + DataHelper.GetParameterName("Description")
				  + ")";

			try
			{
				// Add parameters
				IDataParameter[] dataParams =
					{
						DataHelper.GetParameter("PositionId", cargo.PositionId),
						DataHelper.GetParameter("Date", DataHelper.EmptyDateTime2Null(cargo.Date)),
						DataHelper.GetParameter("JobId", DataHelper.DecimalMin2dcnull(cargo.JobId)),
						DataHelper.GetParameter("JobName", DataHelper.EmptyString2Null(cargo.JobName)),
						DataHelper.GetParameter("TimeCategory", DataHelper.IntMin2inull(cargo.TimeCategory)),
						DataHelper.GetParameter("Pfield1Id", DataHelper.EmptyString2Null(cargo.Pfield1Id)),
						DataHelper.GetParameter("Pfield2Id", DataHelper.EmptyString2Null(cargo.Pfield2Id)),
						DataHelper.GetParameter("Pfield3Id", DataHelper.EmptyString2Null(cargo.Pfield3Id)),
						DataHelper.GetParameter("Pfield4Id", DataHelper.EmptyString2Null(cargo.Pfield4Id)),
						DataHelper.GetParameter("Pfield5Id", DataHelper.EmptyString2Null(cargo.Pfield5Id)),
						DataHelper.GetParameter("AllocatedHours", DataHelper.DoubleMinToDBNull(cargo.AllocatedHours)),
						DataHelper.GetParameter("ExpInfoId", cargo.ExpInfoId),
						DataHelper.GetParameter("Description", DataHelper.EmptyString2Null(cargo.Description)),
					};
				if (transaction == null)
				{
					recordsAffected = helper.ExecuteNonQuery(CommandType.Text, sqlStatement, dataParams);
				}
				else
				{
					recordsAffected = helper.ExecuteNonQuery(transaction, CommandType.Text, sqlStatement, dataParams);
				}
			}
			catch (DbException dbException)
			{
				// The original DbException is kept as the inner exception.
				var ex = new CouldNotSaveDataException("Failed to save export data.", dbException);
				throw ex;
			}

			// Reached only when ExecuteNonQuery returned without throwing, so recordsAffected is
			// always assigned; an insert that reports zero rows is still treated as a failure.
			if (recordsAffected == 0)
			{
				throw new CouldNotSaveDataException("Failed to save export data.");
			}

			Log.TraceExit();
		}

		/// <summary>
		/// Gets allocated hours export data by exportInfoId
		/// </summary>
		/// <param name="exportInfoId">ExportInfoId to filter the list</param>
		/// <param name="transaction">TransactionHelper</param>
		/// <returns>List of exported allocated hours</returns>
		public List<ProjectAllocationExportCargo> GetExportedProjectAllocationByExportInfoId(long exportInfoId, ITransactionHelper transaction)
		{
			Log.TraceEntry(exportInfoId, transaction);

			List<ProjectAllocationExportCargo> projectAllocationExportCargoList = new List<ProjectAllocationExportCargo>();

			IDataReader dataReader = null;

			IDataHelper helper = DataHelper.GetDataHelperObject();

			// Unlike GetAllocatedHoursExportDataList, this query always applies the exp_info_id
			// filter, with its parameter named exportInfoId; the column list and the row mapping
			// are the same.
			string sqlString =
				"SELECT id,position_id,[date],job_id,job_name,time_category,pfield1_id,pfield2_id,pfield3_id,pfield4_id,pfield5_id,allocated_hours,exp_info_id,description" +
				" FROM exp_project_allocation" +
				" WHERE exp_info_id=" + DataHelper.GetParameterName("exportInfoId");

			try
			{
				// set parameters
				IDataParameter[] dataParams =
				{
					DataHelper.GetParameter("exportInfoId", DataHelper.DecimalMin2dcnull(exportInfoId)),
				};

				if (transaction == null)
				{
					dataReader = helper.ExecuteReader(CommandType.Text, sqlString, dataParams);
				}
				else
				{
					dataReader = helper.ExecuteReader(transaction, CommandType.Text, sqlString, dataParams);
				}

				// Uses the same per-row mapping as GetAllocatedHoursExportDataList, so a change to
				// the column list has to be made in both methods.
				while (dataReader.Read())
				{
					ProjectAllocationExportDataReader reader = new ProjectAllocationExportDataReader(dataReader);
					projectAllocationExportCargoList.Add(new ProjectAllocationExportCargo(reader.Id, reader.PositionId, reader.Date, reader.JobId, reader.JobName, reader.TimeCategory, reader.Pfield1Id, reader.Pfield2Id, reader.Pfield3Id, reader.Pfield4Id, reader.Pfield5Id, reader.AllocatedHours, reader.ExpInfoId, reader.Description));
				}
			}
			catch (DbException e)
			{
				throw new CouldNotFetchDataException("Error occurred while getting the allocated hours export data list", e);
			}
			finally
			{
				if (dataReader != null)
				{
					dataReader.Close();
				}
			}

			Log.TraceExit(projectAllocationExportCargoList);
			return projectAllocationExportCargoList;
		}
	}
}
