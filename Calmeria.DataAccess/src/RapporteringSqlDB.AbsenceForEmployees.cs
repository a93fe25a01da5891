/*
 * Reads absence-report data for a set of positions from the database. It returns a summed
 * corrected daily result, the category of an absence code, a day-off check, employee rows per
 * position, absence rows as a DataSet, and deviation, absence and scheduled-absence periods. Most
 * methods build SQL text, insert a position-id filter from SqlInPartHelper and bind dates as named
 * parameters. They run the query standalone, or inside the given transaction when one is passed.
 * Readers are closed in finally blocks, and results become scalars, a DataSet or cargo lists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Rapportering;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Cargo.Konfigurasjon;
using Calmeria.DataAccess.Rapportering;
using Calmeria.DataAccess.Shared;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.DataAccess
{
	public partial class RapporteringSqlDB : AbstractDataAccess
	{
		#region Statistikk fravær	
		

		/// <summary>
		/// Sums korrigert_resultat over daglig_resultat rows with jobb_nr 0 and a positive value,
		/// for the given positions, dates and categories. With no matching rows the SUM is SQL
		/// NULL, which goes through Null2doubleMin before rounding.
		/// </summary>
		public double GetDailyResultsPeriodPosition(List<long> positionIdList, DateTimeInterval datoer, SetupCategorySelectionCargoList categoriesList, ITransactionHelper transaction)
		{
			#region entry logging
			_log.TraceEntry(new object[] { positionIdList, datoer, categoriesList, transaction });
			#endregion

			#region Code
			object resultat;
			// {0} is filled with the position filter. The text deliberately ends with an open
			// "IN(" that the category loop and the closing ")" complete, so categoriesList must
			// hold at least one key.
			String query = "SELECT Sum(korrigert_resultat) FROM daglig_resultat " +
				"WHERE jobb_nr=0 AND korrigert_resultat>0 AND {0} AND dato BETWEEN " + DataHelper.GetParameterName("Start") + " AND " + DataHelper.GetParameterName("End") + " AND kategori_nr IN(";

			// Building the filter and running the query both happen inside this using block, so
			// the SQL runs before the helper is disposed.
			using(SqlInPartHelper sqlInPart = new SqlInPartHelper(transaction,200,1000,"GetDailyResultsPeriodPosition"))
			{

				string positionsPart = sqlInPart.GetInPart(positionIdList, "ansatt_nr");

				String SQL = string.Format(query, positionsPart);

				IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            
				StringBuilder sb = new StringBuilder(SQL);
				int i = 0;
				// Category keys are ints appended as literals with a comma before every key but
				// the first. For example, keys 3 and 7 give "IN(3, 7)".
				foreach(int categoryNo in categoriesList.Keys)
				{
					if(i == 0)
					{
						sb.Append(categoryNo);
					}
					else
					{
						sb.Append(", " + categoryNo.ToString());
					}
					i++;
				}
				sb.Append(")");

				try
				{
					// Both branches send the same SQL and parameters. The only difference is
					// whether the call joins the caller's transaction.
					if(transaction == null)
					{
						resultat = dataHelper.ExecuteScalar(CommandType.Text, sb.ToString(),
							DataHelper.GetParameter("Start", DataHelper.DateTime2dbDateTimeFormat(datoer.Start)),
							DataHelper.GetParameter("End", DataHelper.DateTime2dbDateTimeFormat(datoer.End))
							);
					}
					else
					{
						resultat = dataHelper.ExecuteScalar(transaction, CommandType.Text,sb.ToString(),
							DataHelper.GetParameter("Start", DataHelper.DateTime2dbDateTimeFormat(datoer.Start)),
							DataHelper.GetParameter("End", DataHelper.DateTime2dbDateTimeFormat(datoer.End))
							);
					}
				}
				catch (Exception ex)
				{
					// Any database or conversion failure is wrapped, with the original exception
					// kept as the inner exception.
					throw new CouldNotFetchDataException("An error occurred while categories not included for the absence statistics report, Report failed.", ex);
				}
			}

			#endregion

			#region exit logging
			_log.TraceExit(resultat);
			#endregion

			// Rounds to two decimals, so a sum of 7.456 is returned as 7.46.
			return Math.Round(DataHelper.Null2doubleMin(resultat), 2);
		}
		#endregion


		/// <summary>
		/// Looks up kategori_nr for one absence code. The code number is bound as a parameter
		/// rather than concatenated. When no row matches, the NULL scalar goes through Null2IntMin.
		/// </summary>
		public int SjekkAktivSykOppdatSykmelding(int fravaerskodeNr, ITransactionHelper transaction)
		{
			#region Entry logging
			_log.TraceEntry(new object[] { fravaerskodeNr, transaction });
			#endregion

			#region Code
			object queryResult;
			IDataHelper dataHelper = DataHelper.GetDataHelperObject();
			String query = "SELECT kategori_nr FROM fravaerskode WHERE fravaerskode_nr=" + DataHelper.GetParameterName("fravaerskodeNr");
            
			try
			{
				if(transaction == null)
				{
					queryResult = dataHelper.ExecuteScalar(CommandType.Text, query,
						DataHelper.GetParameter("fravaerskodeNr", fravaerskodeNr)
						);
				}
				else
				{
					queryResult = dataHelper.ExecuteScalar(transaction, CommandType.Text, query,
						DataHelper.GetParameter("fravaerskodeNr", fravaerskodeNr)
						);
				}
			}
			catch(Exception ex)	
			{
				throw new CouldNotFetchDataException("An error occurred while getting absence code for the absence statistics report, Report failed.", ex);
			}
			#endregion

			#region Exit logging
			_log.TraceExit(queryResult);
			#endregion

			// ErFridag below treats int.MinValue from this same helper as "no value", so callers
			// should check for it as well.
			return DataHelper.Null2IntMin(queryResult);
		}
        
        
		/// <summary>
		/// Returns true when none of the positions has a daglig_resultat row with jobb_nr 0 on the
		/// date whose result or days are non-zero. For example, if two positions have only rows
		/// with both values at 0, the count is 0 and the day counts as a day off.
		/// </summary>
		public bool ErFridag(List<long> positionsIdList, System.DateTime dato, ITransactionHelper transaction)
		{
			#region entry logging
			_log.TraceEntry(new object[] { positionsIdList, dato, transaction });
			#endregion

			#region Code
			bool erFridag = false;
			object queryResult;
			IDataHelper dataHelper = DataHelper.GetDataHelperObject();
			// {0} is wrapped in parentheses so the helper's filter is evaluated as one condition
			// before the following ANDs.
			String query = "SELECT Count(*) FROM daglig_resultat "
				+ "WHERE ({0}) AND dato=" + DataHelper.GetParameterName("dato") + " AND (daglig_resultat_resultat<>0 OR daglig_resultat_dager<>0) AND jobb_nr=0";

			using(SqlInPartHelper sqlInPart = new SqlInPartHelper(transaction,200,1000,"ErFridag"))
			{
				string positionsPart = sqlInPart.GetInPart(positionsIdList, "ansatt_nr");

				String SQL = string.Format(query, positionsPart);

				try
				{
					if(transaction == null)
					{
						queryResult = dataHelper.ExecuteScalar(CommandType.Text, SQL,
							DataHelper.GetParameter("dato", DataHelper.DateTime2dbDateTimeFormat(dato))
							);
					}
					else
					{
						queryResult = dataHelper.ExecuteScalar(transaction, CommandType.Text,SQL,
							DataHelper.GetParameter("dato", DataHelper.DateTime2dbDateTimeFormat(dato))
							);
					}
				}
				catch (Exception ex)
				{
					throw new CouldNotFetchDataException("An error occurred while categories not included for the absence statistics report, Report failed.", ex);
				}

				int antallDagligResultat = DataHelper.Null2IntMin(queryResult);            

				// A NULL count converted to int.MinValue and a real count of 0 are both read as a
				// day off. Any positive count means at least one position has activity that day.
				if(antallDagligResultat == int.MinValue || antallDagligResultat == 0)	//er fridag
				{
					erFridag = true;
				}
			}

			#endregion

			#region exit logging
			_log.TraceExit(erFridag);
			#endregion

			return erFridag;
		}


		/// <summary>
		/// Lists one cargo per employee_position row among the given positions. The rows are
		/// limited to those returned by position_assignments_calc for userId, excluding employee
		/// and department id -999 and deleted positions. A row is kept only if its position has at
		/// least one ansatt_dato row in the report period.
		/// </summary>
		public List<AbsencePercentReportEmployeesCargo> ListAllPositionsForSelectedDepartments(string userId, DateTimeInterval rapportDatoer
																							, List<long> positions
			                                                                                , ITransactionHelper transaction)
		{
			#region Entry logging
			_log.TraceEntry(new object[] { userId, rapportDatoer, positions, transaction });
			#endregion

			#region Code
			IDataHelper dataHelper = DataHelper.GetDataHelperObject();
			List<AbsencePercentReportEmployeesCargo> employeeList = new List<AbsencePercentReportEmployeesCargo>();
			IDataReader dr = null;

			string query = @"
            SELECT employee.first_name AS FirstName,employee.last_name AS LastName,employee.employee_id AS EmployeeId,employee_position.position_id AS PositionId,
            employee_position.department_id AS DepartmentId, avdeling.avdeling_navn AS DepartmentName,avdeling.avdeling_nr_alfa AS DepartmentIdAlpha,
            employee_position.position_category_id AS PositionCategoryId,employee_position.working_percentage AS WorkingPercentage, employee.gender AS Gender,
            employee.employee_end_date AS EmployeeEndDate,employee.external_employee_id AS ExternalEmployeeId
            FROM employee_position 
            INNER JOIN position_assignments_calc(" + DataHelper.GetParameterName("userId0") + @") pac ON employee_position.position_id = pac.position_id
            INNER JOIN employee ON employee.employee_id = employee_position.employee_id AND employee.employee_id <> -999
            INNER JOIN avdeling ON avdeling_nr = employee_position.department_id AND avdeling_nr <> -999
            WHERE ({0}) AND EXISTS (SELECT * FROM ansatt_dato WHERE ansatt_nr=employee_position.position_id AND dato BETWEEN " + DataHelper.GetParameterName("Start") + " AND " + DataHelper.GetParameterName("End") + @")
            AND employee_position.deleted = 0";

			using(SqlInPartHelper sqlInPart = new SqlInPartHelper(transaction,200,1000,"ListAllPositionsForSelectedDepartments"))
			{

				// The filter is written against the qualified employee_position.position_id
				// column, because several joined tables are in scope.
				string positionsPart = sqlInPart.GetInPart(positions, "employee_position.position_id");

				String SQL = string.Format(query, positionsPart);

				try
				{
					// userId is bound through GetUserIdParam, and the table function call uses the
					// same "userId0" name.
					List<IDataParameter> parameters = new List<IDataParameter>
					{
						DataHelper.GetUserIdParam("userId0", userId)
						, DataHelper.GetParameter("Start", DataHelper.DateTime2dbDateTimeFormat(rapportDatoer.Start))
						, DataHelper.GetParameter("End", DataHelper.DateTime2dbDateTimeFormat(rapportDatoer.End))
					};

					dr = transaction == null
						? dataHelper.ExecuteReader(CommandType.Text, SQL, parameters.ToArray())
						: dataHelper.ExecuteReader(transaction, CommandType.Text, SQL, parameters.ToArray());
					
					// The reader wrapper is created once. Its properties are read after each Read,
					// so every cargo is filled from the current row.
					AbsencePercentReportEmployeesCargoReader readerObj = new AbsencePercentReportEmployeesCargoReader(dr);
					while (dr.Read())
					{
						AbsencePercentReportEmployeesCargo employeeObj = new AbsencePercentReportEmployeesCargo(readerObj.FirstName, readerObj.LastName, readerObj.EmployeeId, readerObj.PositionId
							, readerObj.DepartmentId, readerObj.DepartmentIdAlpha, readerObj.DepartmentName
                            , readerObj.PositionCategoryId, readerObj.WorkingPercentage, readerObj.Gender, readerObj.EmployeeEndDate, readerObj.ExternalEmployeeId);
						employeeList.Add(employeeObj);
					}
				}
				catch (Exception e)
				{
					throw new CouldNotFetchDataException("An error occurred while listing employees for the absence percent report, Report failed.", e);
				}
				finally
				{
					// The reader is closed whether mapping succeeded or threw. If ExecuteReader
					// itself failed, dr is still null and nothing is closed.
					if(dr != null) 
					{
						dr.Close();
					}
				}
			}
			#endregion

			#region Exit logging
			_log.TraceExit(employeeList);
			#endregion

			return employeeList;
		}


		/// <summary>
		/// The constructor only writes entry and exit trace records.
		/// </summary>
		public RapporteringSqlDB()

		{
			_log.TraceEntry();
			_log.TraceExit();
		}


		/// <summary>
		/// Returns fravaer rows for the listed positions and codes as a DataSet named
		/// "FravaerRapport", with one table "Fravaer". A row qualifies when it starts on or before
		/// tilDato and ends on or after fraDato, or has no end date. For example, with a range of
		/// day 10 to 20, an absence from day 5 to 12 is returned and one starting day 21 is not.
		/// </summary>
		public DataSet ListFravaerRapport(DateTime fraDato, DateTime tilDato, EmployeeAssignmentCargoDictionaryList ansattListe, IdOgStrengListe koderListe
			, List<int> selectedDepartments
			, ITransactionHelper transaction)
		{
			_log?.TraceEntry(new object[] { fraDato, tilDato, ansattListe, koderListe, selectedDepartments, transaction });

			DataSet ds;
			IDataHelper dataHelper = DataHelper.GetDataHelperObject();
			// FravaerFraTid, FravaerTilTid and ReasonText are constant placeholder columns.
			// IsAllDayAbsence is a bound parameter, so every row carries the same value.
			StringBuilder query = new StringBuilder(@"SELECT fravaerskode_nr AS FravaerskodeNr, ansatt_nr AS AnsattNr, fravaer_fra_dato AS FravaerFraDato,
                                                '' AS FravaerFraTid, fravaer_til_dato AS FravaerTilDato, '' AS FravaerTilTid, antall_frav_dager AS AntallFravDager,
                                                sum_frav_tid AS SumFravTid, absence_percentage AS AbsencePercentage, ' ' AS ReasonText, " + DataHelper.GetParameterName("IsAllDayAbsence") + @" AS IsAllDayAbsence FROM fravaer");
			// With departments given, rows are joined to employee_position and kept only for those
			// department ids. These ids are ints and are inserted as literals. Both branches end
			// with an open "(" that the position filter fills.
			if (selectedDepartments != null && selectedDepartments.Count > 0)
			{
				query.Append(" INNER JOIN employee_position empp ON (fravaer.ansatt_nr = empp.position_id) ");
				query.AppendFormat(" WHERE empp.department_id IN ({0}) AND (", String.Join(",", selectedDepartments));
			}
			else
			{
				query.Append(" WHERE (");
			}

			
			string secondPart = ") AND (fravaer_fra_dato<=" + DataHelper.GetParameterName("tilDato")
				+ " AND (fravaer_til_dato>=" + DataHelper.GetParameterName("fraDato")
				+ " OR fravaer_til_dato IS NULL)) ORDER BY fravaer_fra_dato";
			

			using (SqlInPartHelper sqlInPart = new SqlInPartHelper(transaction, 200, 1000, "ListFravaerRapport"))
			{
				// Position ids come from each assignment's PositionId in ansattListe.Values.
				string idPart = sqlInPart.GetInPart(ansattListe.Values.Select(x => x.PositionId), "ansatt_nr");
				query.Append(idPart);
				query.Append(") AND fravaerskode_nr IN(");              
				// koderListe is appended through its string form, so the query relies on that form
				// being a valid list inside IN( ).
				query.Append(koderListe);
				query.Append(secondPart);

				var parameters = new IDataParameter[] { DataHelper.GetParameter("IsAllDayAbsence", "true")
					, DataHelper.GetParameter("tilDato", DataHelper.DateTime2dbDateTimeFormat(tilDato))
					, DataHelper.GetParameter("fraDato", DataHelper.DateTime2dbDateTimeFormat(fraDato)) };
				// No try/catch here, so database errors propagate unwrapped to the caller.
				ds = transaction == null ? dataHelper.ExecuteDataset(CommandType.Text, query.ToString()  , parameters)
					: dataHelper.ExecuteDataset(transaction, CommandType.Text, query.ToString() , parameters);

				// These names are what consumers of the DataSet see. The rename assumes the query
				// produced at least one table.
				ds.DataSetName = "FravaerRapport";
				ds.Tables[0].TableName = "Fravaer";


			}
			_log?.TraceExit(ds);
			return ds;
		}
		
		
		/// <summary>
		/// Returns ansatt_avvik rows for the listed positions and codes whose period touches the
		/// date range. Columns are aliased to the fravaer column names, so the same
		/// AbsenceCargoSimpleReader maps them as it does absence rows.
		/// </summary>
		public List<AbsenceCodeCargoSimpel> ListEmployeesDeviation(DateTime fraDato, DateTime tilDato, EmployeeAssignmentCargoDictionaryList ansattListe
									, IdOgStrengListe koderListe, ITransactionHelper transaction)
		{
			#region Entry logging
			_log.TraceEntry(new object[] { fraDato, tilDato, ansattListe, koderListe, transaction });
			#endregion

			#region Code
			List<AbsenceCodeCargoSimpel> frl = new List<AbsenceCodeCargoSimpel>();
			IDataReader dr = null;
			IDataHelper dataHelper = DataHelper.GetDataHelperObject();
			StringBuilder SqlQuery1 = new StringBuilder(@"Select avviks_nr as fravaerskode_nr,ansatt_nr,avvik_fradato as fravaer_fra_dato,avvik_tildato as fravaer_til_dato from ansatt_avvik where (");
			// Three OR branches: start inside the range with an end by tilDato or open; start on
			// or before fraDato with an end on or after fraDato or open; start on or before
			// tilDato with an end on or after tilDato or open. For example, with a range of 10 to
			// 20, a period from 15 to 25 passes only the third branch, and one from 5 to 8 passes
			// none.
			string query = @") and (((avvik_fradato >= " + DataHelper.GetParameterName("fraDato") + " and avvik_fradato <= " + DataHelper.GetParameterName("tilDato") + ") and (avvik_tildato <= " + DataHelper.GetParameterName("tilDato1") + @" or avvik_tildato is null))
                             or (avvik_fradato <= " + DataHelper.GetParameterName("fraDato1") + " and (avvik_tildato >= " + DataHelper.GetParameterName("fraDato2") + @" or avvik_tildato is null))
                             or (avvik_fradato <= " + DataHelper.GetParameterName("tilDato2") + " and (avvik_tildato >= " + DataHelper.GetParameterName("tilDato3") + " or avvik_tildato is null))) ORDER BY avvik_fradato";
            
			using(SqlInPartHelper sqlInPart = new SqlInPartHelper(transaction,200,1000,"ListEmployeesDeviation"))
			{
                
				string funkId_part = sqlInPart.GetInPart(ansattListe.Values.Select(x => x.PositionId), "ansatt_nr");
				SqlQuery1.Append(funkId_part);
				SqlQuery1.Append(") and avviks_nr in(");              
				SqlQuery1.Append(koderListe);
				SqlQuery1.Append(query);
            
				try
				{
					// Each placeholder has its own name, so one date is bound several times.
					// fraDato, fraDato1 and fraDato2 all carry fraDato, and tilDato to tilDato3
					// all carry tilDato.
					var parameters = new IDataParameter[] { DataHelper.GetParameter("fraDato", DataHelper.DateTime2dbDateTimeFormat(fraDato))
						, DataHelper.GetParameter("tilDato", DataHelper.DateTime2dbDateTimeFormat(tilDato))
						, DataHelper.GetParameter("tilDato1", DataHelper.DateTime2dbDateTimeFormat(tilDato))
						, DataHelper.GetParameter("fraDato1", DataHelper.DateTime2dbDateTimeFormat(fraDato))
						, DataHelper.GetParameter("fraDato2", DataHelper.DateTime2dbDateTimeFormat(fraDato))
						, DataHelper.GetParameter("tilDato2", DataHelper.DateTime2dbDateTimeFormat(tilDato))
						, DataHelper.GetParameter("tilDato3", DataHelper.DateTime2dbDateTimeFormat(tilDato)) };
					// No catch here: query failures reach the caller unwrapped, and only the
					// reader is closed in finally.
					dr = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, SqlQuery1.ToString(), parameters) 
						: dataHelper.ExecuteReader(transaction, CommandType.Text, SqlQuery1.ToString(), parameters);
					AbsenceCargoSimpleReader frastraReader = new AbsenceCargoSimpleReader(dr);
					while(dr.Read()) 
					{
						string frastrakodeStreng = string.Empty;
						// A code missing from koderListe gets an empty name instead of causing a
						// lookup failure.
						if(koderListe.ContainsKey(frastraReader.AbsenceCodeNo))
						{
							frastrakodeStreng = koderListe[frastraReader.AbsenceCodeNo];
						}
						AbsenceCodeCargoSimpel frCargo = new AbsenceCodeCargoSimpel(frastraReader.EmployeeNr, frastraReader.AbsenceCodeNo, frastrakodeStreng, frastraReader.FromDate, frastraReader.TomDate, false);
						frl.Add(frCargo);
					}
				} 
				finally
				{
					if(dr != null)
					{
						dr.Close();
					}
				}

			} 
			#endregion
			#region Exit logging
			_log.TraceExit(frl);
			#endregion
			return frl;
		}

		//List all absence per funksjon
		public List<AbsenceCodeCargoSimpel> HentAbsenceForEmplyees(DateTime fraDato, DateTime tilDato, EmployeeAssignmentCargoDictionaryList ansattListe
									, IdOgStrengListe koderListe, ITransactionHelper transaction)
		{
			#region Entry logging
			_log.TraceEntry(new object[] { fraDato, tilDato, ansattListe, koderListe, transaction });
			#endregion

			#region Code
			// Same flow as ListEmployeesDeviation, but it reads recorded absences from fravaer
			// with the same three-branch overlap test. Rows are returned ordered by start date,
			// and each code is named from koderListe.
			List<AbsenceCodeCargoSimpel>    frl = new List<AbsenceCodeCargoSimpel>();
			IDataReader dr = null;
			IDataHelper dataHelper = DataHelper.GetDataHelperObject();
			StringBuilder SqlQuery1 = new StringBuilder(@"Select fravaerskode_nr,ansatt_nr,fravaer_fra_dato,fravaer_til_dato from fravaer where (");
			string query = @") and (((fravaer_fra_dato >= " + DataHelper.GetParameterName("fraDato") + " and fravaer_fra_dato <= " + DataHelper.GetParameterName("tilDato") + ") and (fravaer_til_dato <= " + DataHelper.GetParameterName("tilDato1") + @" or fravaer_til_dato is null))
                                 or (fravaer_fra_dato <= " + DataHelper.GetParameterName("fraDato1") + " and (fravaer_til_dato >= " + DataHelper.GetParameterName("fraDato2") + @" or fravaer_til_dato is null))
                                 or (fravaer_fra_dato <= " + DataHelper.GetParameterName("tilDato2") + " and (fravaer_til_dato >= " + DataHelper.GetParameterName("tilDato3") + " or fravaer_til_dato is null))) ORDER BY fravaer_fra_dato";
            
			using(SqlInPartHelper sqlInPart = new SqlInPartHelper(transaction,200,1000,"HentAbsenceForEmplyees"))
			{
                
				// The filter uses ansatt_nr, which holds the position id taken from each
				// assignment.
				string funkId_part = sqlInPart.GetInPart(ansattListe.Values.Select(x => x.PositionId), "ansatt_nr");
				SqlQuery1.Append(funkId_part);
				SqlQuery1.Append(") and fravaerskode_nr in(");              
				SqlQuery1.Append(koderListe);
				SqlQuery1.Append(query);
            
				try
				{
					var parameters = new IDataParameter[] { DataHelper.GetParameter("fraDato", DataHelper.DateTime2dbDateTimeFormat(fraDato))
						, DataHelper.GetParameter("tilDato", DataHelper.DateTime2dbDateTimeFormat(tilDato))
						, DataHelper.GetParameter("tilDato1", DataHelper.DateTime2dbDateTimeFormat(tilDato))
						, DataHelper.GetParameter("fraDato1", DataHelper.DateTime2dbDateTimeFormat(fraDato))
						, DataHelper.GetParameter("fraDato2", DataHelper.DateTime2dbDateTimeFormat(fraDato))
						, DataHelper.GetParameter("tilDato2", DataHelper.DateTime2dbDateTimeFormat(tilDato))
						, DataHelper.GetParameter("tilDato3", DataHelper.DateTime2dbDateTimeFormat(tilDato)) };
					dr = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, SqlQuery1.ToString(), parameters) 
						: dataHelper.ExecuteReader(transaction, CommandType.Text, SqlQuery1.ToString(), parameters);
					AbsenceCargoSimpleReader frastraReader = new AbsenceCargoSimpleReader(dr);
					while(dr.Read()) 
					{
						string frastrakodeStreng = string.Empty;
						if(koderListe.ContainsKey(frastraReader.AbsenceCodeNo))
						{
							frastrakodeStreng = koderListe[frastraReader.AbsenceCodeNo];
						}
						// Every cargo is built with false as the last argument. Its name is the
						// code's text from koderListe, or empty.
						AbsenceCodeCargoSimpel frCargo = new AbsenceCodeCargoSimpel(frastraReader.EmployeeNr, frastraReader.AbsenceCodeNo 
							, frastrakodeStreng, frastraReader.FromDate, frastraReader.TomDate, false);
						frl.Add(frCargo);
					}
				} 
				finally
				{
					if(dr != null)
					{
						dr.Close();
					}
				}

			} 
			#endregion
			#region Exit logging
			_log.TraceExit(frl);
			#endregion
			return frl;
		}

		//List scheduled absence per funksjon
		public List<AbsenceCodeCargoSimpel> HentAbsenceScheduledForEmplyees(DateTime fraDato, DateTime tilDato, EmployeeAssignmentCargoDictionaryList ansattListe
			, IdOgStrengListe koderListe, ITransactionHelper transaction)
		{
			#region Entry logging
			_log.TraceEntry(new object[] { fraDato, tilDato, ansattListe, koderListe, transaction });
			#endregion

			#region Code
			// Same flow for planned absences from planlagt_fravaer. Columns are aliased to the
			// fravaer names, so AbsenceCargoSimpleReader maps them the same way.
			List<AbsenceCodeCargoSimpel> frl = new List<AbsenceCodeCargoSimpel>();
			IDataReader dr = null;
			IDataHelper dataHelper = DataHelper.GetDataHelperObject();
			StringBuilder SqlQuery1 = new StringBuilder(@"Select fravaerskode_nr,ansatt_nr,planlagt_fravaer_fra_dato as fravaer_fra_dato,
                                                 planlagt_fravaer_til_dato As fravaer_til_dato from planlagt_fravaer where (");
			// In the first branch the second test is on planlagt_fravaer_fra_dato, not the end
			// date. That branch therefore matches any start inside the range regardless of end.
			// For example, with a range of 10 to 20, a plan from 15 to 30 passes it.
			string query = @") and (((planlagt_fravaer_fra_dato >= " + DataHelper.GetParameterName("fraDato") + " and planlagt_fravaer_fra_dato <= " + DataHelper.GetParameterName("tilDato") + ") and (planlagt_fravaer_fra_dato <= " + DataHelper.GetParameterName("tilDato1") + @" or planlagt_fravaer_til_dato is null))
                                 or (planlagt_fravaer_fra_dato <= " + DataHelper.GetParameterName("fraDato1") + " and (planlagt_fravaer_til_dato >= " + DataHelper.GetParameterName("fraDato2") + @" or planlagt_fravaer_til_dato is null))
                                 or (planlagt_fravaer_fra_dato <= " + DataHelper.GetParameterName("tilDato2") + " and (planlagt_fravaer_til_dato >= " + DataHelper.GetParameterName("tilDato3") + " or planlagt_fravaer_til_dato is null))) ORDER BY planlagt_fravaer_fra_dato";
            
			using(SqlInPartHelper sqlInPart = new SqlInPartHelper(transaction,200,1000,"HentAbsenceScheduledForEmplyees"))
			{
                
				string funkId_part = sqlInPart.GetInPart(ansattListe.Values.Select(x => x.PositionId), "ansatt_nr");
				SqlQuery1.Append(funkId_part);
				SqlQuery1.Append(") and fravaerskode_nr in(");              
				SqlQuery1.Append(koderListe);
				SqlQuery1.Append(query);

				try
				{
					var parameters = new IDataParameter[] { DataHelper.GetParameter("fraDato", DataHelper.DateTime2dbDateTimeFormat(fraDato))
						, DataHelper.GetParameter("tilDato", DataHelper.DateTime2dbDateTimeFormat(tilDato))
						, DataHelper.GetParameter("tilDato1", DataHelper.DateTime2dbDateTimeFormat(tilDato))
						, DataHelper.GetParameter("fraDato1", DataHelper.DateTime2dbDateTimeFormat(fraDato))
						, DataHelper.GetParameter("fraDato2", DataHelper.DateTime2dbDateTimeFormat(fraDato))
						, DataHelper.GetParameter("tilDato2", DataHelper.DateTime2dbDateTimeFormat(tilDato))
						, DataHelper.GetParameter("tilDato3", DataHelper.DateTime2dbDateTimeFormat(tilDato)) };
					// As in the sibling methods, no catch is present: exceptions propagate, and
					// the reader is closed in finally.
					dr = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, SqlQuery1.ToString(), parameters) 
						: dataHelper.ExecuteReader(transaction, CommandType.Text, SqlQuery1.ToString(), parameters);
					AbsenceCargoSimpleReader frastraReader = new AbsenceCargoSimpleReader(dr);
					while(dr.Read()) 
					{
						string frastrakodeStreng = string.Empty;
						if(koderListe.ContainsKey(frastraReader.AbsenceCodeNo))
						{
							frastrakodeStreng = koderListe[frastraReader.AbsenceCodeNo];
						}
						AbsenceCodeCargoSimpel frCargo = new AbsenceCodeCargoSimpel(frastraReader.EmployeeNr, frastraReader.AbsenceCodeNo
							, frastrakodeStreng, frastraReader.FromDate, frastraReader.TomDate, false);
						frl.Add(frCargo);
					}
				} 
				finally
				{
					if(dr != null)
					{
						dr.Close();
					}
				}
			} 

			#endregion
			#region Exit logging
			_log.TraceExit(frl);
			#endregion
			return frl;
		}
	}
}
