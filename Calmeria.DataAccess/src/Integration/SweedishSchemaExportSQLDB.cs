/*
 * Reads data for a schema export from two sources. One is the employees whose employment overlaps
 * a date range, optionally limited to the given positionIds matched against ansatt_nr. The other
 * is the working-pass rows of one calculation schema. Both methods build SQL with named
 * parameters, run it on the caller's transaction or without one when it is null, map each row
 * through a DataReaderWrapper subclass into a cargo object and close the reader in finally. Any
 * exception, not only a DbException, is wrapped in CouldNotFetchDataException with a resource key
 * set.
 */
namespace Calmeria.DataAccess.Integration
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.Common;
	using System.Linq;
	using Calmeria.Cargo.Integration;
	using Calmeria.Cargo.Integration.Export;
	using Calmeria.DataAccess.Felles;
	using SupportLibrary.Data;
	using SupportLibrary.Exceptions;
	using SupportLibrary.Logging;

	/// <summary>
	/// SQL server data access class for managing export.
	/// </summary>
	public class SweedishSchemaExportSQLDB : AbstractDataAccess
	{
		private static readonly ITraceLog Log = SupportLibrary.Logging.LogHelper.GetTraceLogger(typeof(SweedishSchemaExportSQLDB));

		/// <summary>
		/// Initializes a new instance of the <see cref="SweedishSchemaExportSQLDB"/> class.
		/// </summary>
		public SweedishSchemaExportSQLDB()
		{
			Log.TraceEntry();
			Log.TraceExit();
		}

		/// <summary>
		/// Gets employeedetails list from the database
		/// </summary>
		/// <param name="positionIds">Position Ids</param>
		/// <param name="fromDate">From Date</param>
		/// <param name="toDate">To Date</param>
		/// <param name="transaction">TransactionHelper</param>
		/// <returns>List</returns>
		public List<SweedishSchemaEmployeeDataCargo> ListEmployeeDetailsForSweedishSchemaExport(List<long> positionIds, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
		{
			Log.TraceEntry(positionIds, transaction);
			IDataHelper helper = DataHelper.GetDataHelperObject();
			IDataReader dataReader = null;

			// Both dates pass through DataHelper.EmptyDateTime2Null before binding, and the names
			// toDate and fromDate must match the placeholders built into sqlSelect.
			IDataParameter[] dataParams =
			{
				DataHelper.GetParameter("toDate", DataHelper.EmptyDateTime2Null(toDate)),
				DataHelper.GetParameter("fromDate", DataHelper.EmptyDateTime2Null(fromDate))
			};

			string where = string.Empty;
			List<SweedishSchemaEmployeeDataCargo> sweedishSchemaEmployeeDataCargoList = new List<SweedishSchemaEmployeeDataCargo>();

			// positionIds must not be null, since Any is called on it; an empty list adds no
			// filter, so every employee in the date range is returned.
			if (positionIds.Any())
			{
				where = " AND (" + SQLHelper.ExpandInClause("ansatt_nr in ({0})", positionIds, 1000) + ")";
			}

			// An employee is included when employment starts on or before toDate and ends on or
			// after fromDate or has no end date, so the two periods overlap. For a range of day 1
			// to day 31, someone starting on day 15 with no end is included, while someone who
			// left the day before day 1 is not. The where text is inserted at {0}.
			string sqlSelect = string.Format("SELECT Ansatt_nr,external_employee_id,firma_nr,ansatt_til_dato FROM ansatt WHERE ansatt_fra_dato<=" + DataHelper.GetParameterName("toDate") + " AND (ansatt_til_dato>=" + DataHelper.GetParameterName("fromDate") + " OR ansatt_til_dato IS NULL) AND ansatt_nr <> -999999 {0}", where);

			try
			{
				dataReader = transaction == null ? helper.ExecuteReader(CommandType.Text, sqlSelect, dataParams) : dataReader = helper.ExecuteReader(transaction, CommandType.Text, sqlSelect, dataParams);
				// The wrapper is created once before the loop; its getters read dataReader at the
				// moment of access, so each call inside the loop sees the current row.
				SweedishSchemaEmployeeDataReader reader = new SweedishSchemaEmployeeDataReader(dataReader);

				while (dataReader.Read())
				{
					var sweedishschemaEmployeeData = new SweedishSchemaEmployeeDataCargo(reader.AnsattNr, reader.ExternalEmployeeId, reader.FirmaNr, reader.AnsattTilDato);
					sweedishSchemaEmployeeDataCargoList.Add(sweedishschemaEmployeeData);
				}
			}
			catch (Exception ex)
			{
				// Because Exception is caught, errors raised while mapping rows are wrapped as
				// well as database errors, and the resource key is attached to the wrapper.
				var ex1 = new CouldNotFetchDataException("Error while retreiving Sweedish Schema Export list: ", ex);
				ex1.ResourceName = "WinTidFM_Generell_KlarteIkkeViseData";
				throw ex1;
			}
			finally
			{
				if (dataReader != null)
				{
					dataReader.Close();
				}
			}

			Log.TraceExit(sweedishSchemaEmployeeDataCargoList);
			return sweedishSchemaEmployeeDataCargoList;
		}

		/// <summary>
		/// Gets hogiaSchemaExport list from the database
		/// </summary>
		/// <param name="skjemaNr">Skjema Nr</param>
		/// <param name="transaction">TransactionHelper</param>
		/// <returns>List</returns>
		public List<HogiaSchemaExportCargo> ListHogiaArbetsPass(int skjemaNr, ITransactionHelper transaction)
		{
			Log.TraceEntry(skjemaNr, transaction);
			IDataHelper helper = DataHelper.GetDataHelperObject();
			IDataReader dataReader = null;
			List<HogiaSchemaExportCargo> hogiaSchemaExportCargoList = new List<HogiaSchemaExportCargo>();
			// Joins the two schema tables on skjema_nr, keeps only rows with fravaer_sone=1 and
			// orders them by sone_nr, so the returned list follows zone order.
			string sqlSelect = "SELECT beregningsskjema.skjema_nr, dogn_utvidelse_minus, skjema_arb_lengde,fra_klokke,til_klokke FROM beregningsskjema,ber_skjema_statisk WHERE beregningsskjema.skjema_nr=" + DataHelper.GetParameterName("skjemaNr") + " AND fravaer_sone=1 AND beregningsskjema.skjema_nr=ber_skjema_statisk.skjema_nr ORDER BY ber_skjema_statisk.sone_nr";

			try
			{
				IDataParameter[] dataParams =
				{
				  DataHelper.GetParameter("skjemaNr", skjemaNr),
				};

				if (transaction == null)
				{
					dataReader = helper.ExecuteReader(CommandType.Text, sqlSelect, dataParams);
				}
				else
				{
					dataReader = helper.ExecuteReader(transaction, CommandType.Text, sqlSelect, dataParams);
				}

				// As in the employee query, one wrapper serves every row because its getters read
				// the current row of dataReader.
				HogiaSchemaExportCargoReader reader = new HogiaSchemaExportCargoReader(dataReader);
				while (dataReader.Read())
				{
					var hogiaSchemaEmployeeData = new HogiaSchemaExportCargo(reader.SkjemaNr, reader.DognUtvidelseMinus, reader.SkjemaArbLengde, reader.FraKlokke, reader.TilKlokke);
					hogiaSchemaExportCargoList.Add(hogiaSchemaEmployeeData);
				}
			}
			catch (Exception ex)
			{
				var ex1 = new CouldNotFetchDataException("Error while retreiving Sweedish Schema Export list: ", ex);
				ex1.ResourceName = "WinTidFM_Generell_KlarteIkkeViseData";
				throw ex1;
			}
			finally
			{
				if (dataReader != null)
				{
					dataReader.Close();
				}
			}

			Log.TraceExit(hogiaSchemaExportCargoList);
			return hogiaSchemaExportCargoList;
		}
	}
}
