/*
 * Reads and writes the cost center setup tables: setups in ksted_oppsett, their levels in
 * ksted_nivaa, level data items in ksted_data, plus lookups against ksted_verdier, firma and
 * kostnadssted. Every method fetches an IDataHelper from DataHelper.GetDataHelperObject, builds
 * SQL text with DataHelper.GetParameterName and binds the values through DataHelper.GetParameter.
 * Each query then runs either on its own or inside the caller's ITransactionHelper when one is
 * passed. The Check methods return true when a COUNT query finds at least one matching row, so a
 * caller can test for clashes or dependent rows before inserting, renaming or deleting. Apart from
 * the static trace logger no state is kept between calls, and most methods rewrap a DbException as
 * Exception with the original as inner exception.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Text;
using Calmeria.DataAccess.Kostnadssted;
using Calmeria.Cargo.Kostnadssted;
using Calmeria.Cargo.Felles;
using System.Collections.Generic;
using SupportLibrary.Data;
using SupportLibrary.Logging;

namespace Calmeria.DataAccess
{
	/// <summary>
	/// Used to conectto database and execute all the methods for the Create CostCenter Setup
	/// </summary>
	public class CostCenterSetupSqlDb : AbstractDataAccess
	{
		/// <summary>
		/// One logger shared by every instance. Each method brackets its work with TraceEntry and
		/// TraceExit, and when an exception escapes, TraceExit is not reached.
		/// </summary>
		private static readonly ITraceLog Log = LogHelper.GetTraceLogger(
		   typeof(CostCenterSetupSqlDb));

		/// <summary>
		/// Holds no state of its own; every method fetches its data helper on each call instead of
		/// keeping one here.
		/// </summary>
		public CostCenterSetupSqlDb()
			: base()
		{
			Log.TraceEntry();			
			Log.TraceExit();
		}

		/// <summary>
		/// Check if the attempted Setup Name is already in use or not.
		/// <param name="setupId">Setup ID</param>
		/// </summary>
		public bool CheckIfCostCenterSetuptNameIsInUse(int setupId, string setupName, ITransactionHelper transaction)
		{
			// Counts setups that carry the given name under a different number, so a setup does
			// not clash with its own name. Example: setup 5 is named A; checking (5, "A") finds no
			// other row and returns false, while checking (6, "A") counts setup 5 and returns
			// true. An ID that no row has checks the name against every setup.
			Log.TraceEntry(new object[] { setupId, setupName, transaction});

			IDataHelper dbh = DataHelper.GetDataHelperObject();
			bool noRows;
			// The names given to GetParameterName here must match the names given to GetParameter
			// below, or the placeholders in the text stay unbound.
			string sqlText = "SELECT COUNT(*) FROM ksted_oppsett WHERE ks_o_navn = " + DataHelper.GetParameterName("setupName") +" and ks_o_nr <>" + 
				DataHelper.GetParameterName("setupId") + " ";
			try
			{
				IDataParameter[] sqlParams = new IDataParameter[] {					
					DataHelper.GetParameter(
						"setupName", 
						setupName),
						DataHelper.GetParameter(
						"setupId", 
						setupId)
				};
				// With no transaction the helper runs the query on its own; with one, the query
				// runs inside the caller's transaction and so sees that transaction's own
				// uncommitted changes.
				if (transaction == null)
				{
					// noRows becomes true when COUNT(*) is nonzero, that is when another setup
					// already has this name.
					noRows = System.Convert.ToInt32(dbh.ExecuteScalar(
						CommandType.Text, 
						sqlText, 
						sqlParams)) != 0;
				}
				else
				{
					noRows = System.Convert.ToInt32(dbh.ExecuteScalar(
						transaction, 
						CommandType.Text, 
						sqlText, 
						sqlParams)) != 0;
				}
			}
			catch (DbException e)
			{
				// Only DbException is caught and rewrapped with a readable message; the provider
				// error stays reachable as the inner exception, and other exception types pass
				// through unchanged.
				throw new Exception("Failed to check for the cost center setup name is in use.", e);
			}
			Log.TraceExit(noRows);
			return (noRows);
		}

		/// <summary>
		/// Check if the attempted Setup ID is in use or not by a firm.
		/// <param name="setupId">Setup ID</param>
		/// </summary>
		public bool CheckCostCenterSetupIdInFirm(int setupId, ITransactionHelper transaction)
		{
			// Counts firms whose ks_oppsett_nr points at the setup; a true result means at least
			// one firm refers to it.
			Log.TraceEntry(new object[] { setupId, transaction });

			IDataHelper dbh = DataHelper.GetDataHelperObject();
			bool noRows;
			// COUNT(firma_nr) counts only rows where firma_nr is not null, unlike COUNT(*) in the
			// other checks.
			string sqlText = "SELECT COUNT(firma_nr) FROM firma WHERE ks_oppsett_nr=" + DataHelper.GetParameterName("setupId");
			try
			{
				IDataParameter[] sqlParams = new IDataParameter[]
					{
						DataHelper.GetParameter("setupId", 
						setupId)
					};
				if (transaction == null)
				{
					noRows = System.Convert.ToInt32(dbh.ExecuteScalar(
						CommandType.Text, 
						sqlText, 
						sqlParams)) != 0;
				}
				else
				{
					noRows = System.Convert.ToInt32(dbh.ExecuteScalar(
						transaction, 
						CommandType.Text, 
						sqlText, 
						sqlParams)) != 0;
				}
			}
			catch (DbException e)
			{
				throw new Exception("Failed to check for the cost center setup is in use by firm.", e);
			}
			Log.TraceExit(noRows);
			return (noRows);
		}

		/// <summary>
		/// Check if the attempted Cost Center Level data is already in use or not.
		/// <param name="setupID">Setup ID</param>
		/// </summary>
		public bool CheckCostCenterLevelDataInVerdier(Int32 type, int setupID, int levelID, string dataNr, ITransactionHelper transaction)
		{
			// Checks ksted_verdier for value rows that reference a setup, either across the whole
			// setup or narrowed to one level data item, depending on how type compares with
			// CostCenterSetupEnum.
			Log.TraceEntry(new object[] { type, setupID, levelID, dataNr, transaction });

			IDataHelper dbh = DataHelper.GetDataHelperObject();
			bool noRows;
			// Starts as an empty array so the variable is assigned on every path; each branch
			// below replaces it with parameters that match the SQL it builds.
			IDataParameter[] sqlParams = new IDataParameter[0];


			// The base query filters on the setup alone, and the Data branch appends the level and
			// data filters to it.
			StringBuilder sqlText = new StringBuilder("SELECT COUNT(*) FROM ksted_verdier WHERE ks_v_oppsett_nr=" + DataHelper.GetParameterName("setupID") + " ");
			try
			{
				// Example: type Data with setup 3, level 2 and data "A10" counts value rows with
				// exactly those three numbers, while type Setup counts every value row under setup
				// 3.
				if (type == (Int32)CostCenterSetupEnum.Data)
				{
					// The data number is bound as a string, as it arrives in dataNr, while setup
					// and level are bound as ints.
					sqlText.Append(" and ks_v_nivaa_nr=" + DataHelper.GetParameterName("levelID") + "  and ks_v_data_nr =" + DataHelper.GetParameterName("dataNr") + " ");
					sqlParams = new IDataParameter[] {					
					DataHelper.GetParameter(
						"setupID", 
						setupID),
						DataHelper.GetParameter(
						"levelID", 
						levelID),
						DataHelper.GetParameter(
						"dataNr", 
						dataNr)
				};
				}
				else if (type == (Int32)CostCenterSetupEnum.Setup)
				{
					// Setup-wide check: only the setup parameter is bound, matching the base query
					// with nothing appended.
					sqlParams = new IDataParameter[] {					
					DataHelper.GetParameter(
						"setupID", 
						setupID)							
				};
				}
				// sqlText is turned into a string only here, after every append has been made.
				if (transaction == null)
				{
					noRows = System.Convert.ToInt32(dbh.ExecuteScalar(
						CommandType.Text,
						sqlText.ToString(),
						sqlParams)) != 0;
				}
				else
				{
					noRows = System.Convert.ToInt32(dbh.ExecuteScalar(
						transaction,
						CommandType.Text,
						sqlText.ToString(),
						sqlParams)) != 0;
				}
			}
			catch (DbException e)
			{
				throw new Exception("Failed to check for the cost center level data in use.", e);
			}
			Log.TraceExit(noRows);
			return (noRows);
		}

		/// <summary>
		/// Counts ksted_data rows under one level of a setup; true means the level still has data
		/// items.
		/// </summary>
		public bool CheckCostCenterLevelIDInUse(int setupID,int levelID,  ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { setupID, levelID, transaction});

			IDataHelper dbh = DataHelper.GetDataHelperObject();
			bool noRows;
			// A level number is always matched together with its setup number, here and in every
			// other query in this class that filters on a level.
			string sqlText = "SELECT COUNT(*) FROM ksted_data WHERE ks_d_oppsett_nr=" + DataHelper.GetParameterName("setupID") + " and ks_d_nivaa_nr=" +
				 DataHelper.GetParameterName("levelID");
			try
			{
				IDataParameter[] sqlParams = new IDataParameter[] {					
					DataHelper.GetParameter(
						"setupID", 
						setupID),
						DataHelper.GetParameter(
						"levelID", 
						levelID)
				};
				if (transaction == null)
				{
					noRows = System.Convert.ToInt32(dbh.ExecuteScalar(
						CommandType.Text, 
						sqlText, 
						sqlParams)) != 0;
				}
				else
				{
					noRows = System.Convert.ToInt32(dbh.ExecuteScalar(
						transaction, 
						CommandType.Text, 
						sqlText, 
						sqlParams)) != 0;
				}
			}
			catch (DbException e)
			{
				throw new Exception("Failed to check the cost center level Id in use.", e);
			}
			Log.TraceExit(noRows);
			return (noRows);
		}
		/// <summary>
		/// Check if the attempted Cost Center Level data ID already exists or not.
		/// <param name="costCenterSetupID">Setup ID</param>
		/// </summary>
		public bool CheckIfCostCenterLevelDataIDIsInUse(int costCenterSetupID,  int costCenterLevelID, string dataNr, ITransactionHelper transaction)
		{
			// Tests whether the exact key of setup, level and data number already exists in
			// ksted_data. These are the same three key columns that NewCostCenterLevelData writes,
			// so calling this first with the same values detects a duplicate.
			Log.TraceEntry(new object[] { costCenterSetupID, costCenterLevelID, dataNr, transaction });

			IDataHelper dbh = DataHelper.GetDataHelperObject();
			bool noRows;
			// ks_d_data_nr is compared with the string parameter dataNr, while the setup and level
			// numbers are ints.
			string sqlText = "SELECT COUNT(*) FROM ksted_data WHERE ks_d_oppsett_nr =" + DataHelper.GetParameterName("costCenterSetupID") + " and " +
				" ks_d_nivaa_nr=" +	DataHelper.GetParameterName("costCenterLevelID") + " and ks_d_data_nr =" +
				 DataHelper.GetParameterName("dataNr");
			try
			{
				IDataParameter[] sqlParams = new IDataParameter[] {					
					DataHelper.GetParameter(
						"costCenterSetupID", 
						costCenterSetupID),
						DataHelper.GetParameter(
						"costCenterLevelID", 
						costCenterLevelID),
						DataHelper.GetParameter(
						"dataNr", 
						dataNr)
				};
				if (transaction == null)
				{
					noRows = System.Convert.ToInt32(dbh.ExecuteScalar(
						CommandType.Text,
						sqlText,
						sqlParams)) != 0;
				}
				else
				{
					noRows = System.Convert.ToInt32(dbh.ExecuteScalar(
						transaction,
						CommandType.Text,
						sqlText,
						sqlParams)) != 0;
				}
			}
			catch (DbException e)
			{
				throw new Exception("Failed to check cost center level data id already exists or not.", e);
			}
			Log.TraceExit(noRows);
			return (noRows);
		}
		/// <summary>
		/// Used to list all the costCenter Settings which are associated to a user
		/// </summary>
		/// <param name="transaction">TransactionHelper instance</param>
		/// <returns>List of the associated setup ids and names</returns>
		public GeneriskIdOgVerdiListe<int,string> ListKostnadstedOppsettForBruker(string brukerId, ITransactionHelper transaction)
		{
			// Lists the setups linked to one user through bruker_ks_oppsett, as pairs of setup
			// number and name. A user with no links gets an empty list, not null.
			Log.TraceEntry(new object[] {brukerId,transaction});
			IDataHelper dbh = DataHelper.GetDataHelperObject();
			IDataReader reader = null;
			GeneriskIdOgVerdiListe<int, string> result = new GeneriskIdOgVerdiListe<int, string>();
			// The implicit join keeps only setups that have a link row for this user, and the two
			// columns are aliased Id and Navn.
			string sqlText = "SELECT ksted_oppsett.ks_o_nr AS Id, ksted_oppsett.ks_o_navn AS Navn"+
						" FROM ksted_oppsett,bruker_ks_oppsett"+
						" WHERE ksted_oppsett.ks_o_nr=bruker_ks_oppsett.oppsett_nr"+
						" AND bruker_ks_oppsett.bruker_id=" + DataHelper.GetParameterName("brukerId");

			try
			{
				IDataParameter[] sqlParams = new IDataParameter[]
					{
						DataHelper.GetParameter("brukerId", 
												brukerId)
					};
				// Same transaction choice as in the other methods: standalone when null, otherwise
				// inside the caller's transaction.
				if (transaction == null)
				{
					reader =  dbh.ExecuteReader(
						CommandType.Text, 
						sqlText, sqlParams);
				}
				else
				{
					reader = dbh.ExecuteReader(
						transaction,
						CommandType.Text, 
						sqlText, sqlParams);
				}

				// Here rows are advanced through the wrapper's own Read, whereas the other list
				// methods call Read on the raw reader and use their wrapper only for column
				// values.
				IdOgNavnReader idOgNavnReader = new IdOgNavnReader(reader);
				while (idOgNavnReader.Read())
				{
					// Pairs are added in the order the database returns them; the query has no
					// ORDER BY.
					result.Add(idOgNavnReader.Id,idOgNavnReader.Navn);
				}
			}
			finally
			{
				// There is no catch in this method, so a DbException reaches the caller unwrapped.
				// The finally still closes the reader, and reader stays null if ExecuteReader
				// itself threw, which is why it is checked.
				if (reader != null)
				{
					reader.Close();
				}
			}

			Log.TraceExit(result);
			return result;
		}
		/// <summary>
		/// Used to list all the costCenter Settings
		/// </summary>
		/// <param name="transaction">TransactionHelper instance</param>
		/// <returns>List of CostCenterSetup instance which contain the associated id and name</returns>
		public List<CostCenterSetupCargo> ListCostCenterSetup(ITransactionHelper transaction)
		{			
			// Reads every row of ksted_oppsett into CostCenterSetupCargo objects holding number
			// and name; an empty table gives an empty list.
			Log.TraceEntry(new object[] { transaction });
			IDataReader reader = null;
			IDataHelper dbh = DataHelper.GetDataHelperObject();
			List<CostCenterSetupCargo> result = new List<CostCenterSetupCargo>();
			string sqlText = "SELECT * FROM ksted_oppsett";
			
			try
			{
				if (transaction == null)
				{
					reader = dbh.ExecuteReader(
						CommandType.Text,
						sqlText);
				}
				else
				{
					reader = dbh.ExecuteReader(
						transaction,
						CommandType.Text,
						sqlText);
				}

				CostCenterSetupReader costCenterSetupReader = new CostCenterSetupReader(reader);
				// Read is called on the raw reader that the wrapper was built on, so after each
				// call the wrapper's properties give the values of the current row.
				while (reader.Read())
				{
					CostCenterSetupCargo returnValue = new CostCenterSetupCargo(costCenterSetupReader.CostCenterSetupID, costCenterSetupReader.CostCenterSetupName);
					result.Add(returnValue);
				}

				
			}
			catch (DbException e)
			{
				// Wraps only DbException; the reader is still closed by the finally block that
				// follows.
				throw new Exception("Failed to retrieve the Setup details", e);
			}
			finally
			{
				if (reader != null)
				{
					reader.Close();
				}
			}
			Log.TraceExit(result);
			return result;
		}

		/// <summary>
		/// Used to list the cost center levels of a setup
		/// </summary>
		/// <param name="transaction">TransactionHelper instance</param>
		/// <returns>List of CostCenterLevel instances which contain the level id and name</returns>
		public RelationCargoList<CostCenterLevelCargo> GetCostCenterLevel(int costCenterSetupID, ITransactionHelper transaction)
		{
			// Loads the levels of one setup and wraps them in a RelationCargoList; a setup with no
			// levels yields a list with no entries.
			Log.TraceEntry(new object[] { costCenterSetupID, transaction });
			IDataReader reader = null;
			IDataHelper dbh = DataHelper.GetDataHelperObject();
			RelationCargoList<CostCenterLevelCargo> result;
			string sqlText = "SELECT * FROM  ksted_nivaa WHERE ks_n_oppsett_nr=" + DataHelper.GetParameterName("costCenterSetupID");

			try
			{
				IDataParameter[] sqlParams = new IDataParameter[]
					{
						DataHelper.GetParameter("costCenterSetupID", 
												costCenterSetupID)						
					};


				if (transaction == null)
				{
					reader = dbh.ExecuteReader(
						CommandType.Text,
						sqlText, sqlParams);
				}
				else
				{
					reader = dbh.ExecuteReader(
						transaction,
						CommandType.Text,
						sqlText, sqlParams);
				}

				// Built over the same reader that the loop advances, so each property access reads
				// the current level row.
				CostCenterLevelReader costCenterSetupReader = new CostCenterLevelReader(reader);
				List<CostCenterLevelCargo> arrResults = new List<CostCenterLevelCargo>();
				while (reader.Read())
				{
					CostCenterLevelCargo returnValue = new CostCenterLevelCargo(costCenterSetupReader.CostCenterLevelID, costCenterSetupReader.CostCenterLevelName);
					arrResults.Add(returnValue);
				}


				// Rows are first gathered in a plain list and handed to RelationCargoList in one
				// call, once the reader has been read to the end.
				result = new RelationCargoList<CostCenterLevelCargo>(arrResults);


			}
			catch (DbException e)
			{
				// The setup ID is put into the message so the failing call can be told apart from
				// the exception alone.
				throw new Exception("Failed to retrieve the Cost Center Level details for the setup ID " + costCenterSetupID.ToString(), e);
			}
			finally
			{
				if (reader != null)
				{
					reader.Close();
				}
			}
			Log.TraceExit(result);
			return result;
		}

		/// <summary>
		/// Used to list the data of a cost center level
		/// </summary>
		/// <param name="transaction">TransactionHelper instance</param>
		/// <returns>List of CostCenterLevelData instances which contain the data id and name</returns>
		public RelationCargoList<CostCenterLevelDataCargo> GetCostCenterLevelData(int costCenterSetupID, int costCenterLevelID, ITransactionHelper transaction)
		{
			// Follows the same pattern as GetCostCenterLevel one table down: the data items of one
			// level, filtered by both setup and level.
			Log.TraceEntry(new object[] { costCenterSetupID, costCenterLevelID, transaction });
			IDataReader reader = null;
			IDataHelper dbh = DataHelper.GetDataHelperObject();
			RelationCargoList<CostCenterLevelDataCargo> result;
			string sqlText = "SELECT * FROM ksted_data WHERE ks_d_oppsett_nr=" + DataHelper.GetParameterName("costCenterSetupID") +
				" and ks_d_nivaa_nr=" + DataHelper.GetParameterName("costCenterLevelID") + " ";
			try
			{
				IDataParameter[] sqlParams = new IDataParameter[]
					{
						DataHelper.GetParameter("costCenterSetupID", 
						costCenterSetupID),
						DataHelper.GetParameter("costCenterLevelID", costCenterLevelID)
					};

				if (transaction == null)
				{
					reader = dbh.ExecuteReader(
						CommandType.Text,
						sqlText, sqlParams);
				}
				else
				{
					reader = dbh.ExecuteReader(
						transaction,
						CommandType.Text,
						sqlText, sqlParams);
				}
				// Like the level reader above, this wrapper reads from the raw reader that the
				// loop advances.
				CostCenterLevelDataReader costCenterSetupReader = new CostCenterLevelDataReader(reader);
				List<CostCenterLevelDataCargo> arrResults = new List<CostCenterLevelDataCargo>();
				while (reader.Read())
				{
					CostCenterLevelDataCargo returnValue = new CostCenterLevelDataCargo(costCenterSetupReader.CostCenterLevelDataID, costCenterSetupReader.CostCenterLevelDataName);
					arrResults.Add(returnValue);
				}

				result = new RelationCargoList<CostCenterLevelDataCargo>(arrResults);
			}
			catch (DbException e)
			{
				// For setup 3 and level 2 the message ends with "setup ID 3 and for Level ID 2".
				throw new Exception("Failed to retrieve the Cost Center Level data details for the " + 
					string.Format("setup ID {0} and for Level ID {1}",costCenterSetupID,costCenterLevelID), e);
			}
			finally
			{
				if (reader != null)
				{
					reader.Close();
				}
			}
			Log.TraceExit(result);
			return result;
		}
		/// <summary>
		/// Used to insert a new CostCenterSetup into the database.
		/// </summary>
		/// <param name="cargo">The CostCenterSetup to insert</param>
		/// <param name="transaction">The transaction(or null) to use when performing the query</param>
		public int NewCostCenterSetup(CostCenterSetupCargo cargo, ITransactionHelper transaction)
		{
			// Inserts a setup with only its name and returns the number the database gave it. No
			// setup number is sent; the batch reads it back with SCOPE_IDENTITY(), which on SQL
			// Server returns the last identity value created in the same scope.
			Log.TraceEntry(new object[] {cargo,transaction});
			IDataHelper dbh = DataHelper.GetDataHelperObject();
			int output;
			// Two statements in one command text: the insert, and then a SELECT that assigns
			// SCOPE_IDENTITY() to the output parameter.
			string sqlText = "insert into ksted_oppsett "+
							"(ks_o_navn) "+
							"values (" + DataHelper.GetParameterName("CostCenterSetupName") +
							 ") " +	
							 "SELECT " + DataHelper.GetParameterName("output") +
							 " = SCOPE_IDENTITY()";	
			try
			{
				IDataParameter[] sqlParams = new IDataParameter[] {					
					DataHelper.GetParameter(
						"CostCenterSetupName",
						cargo.CostCenterSetupName),															
					DataHelper.GetParameter ("output", GeneralDbType.Int, 4, ParameterDirection.Output)		
				};
				if (transaction == null)
				{
					dbh.ExecuteNonQuery(CommandType.Text, sqlText, sqlParams);
				}
				else
				{
					dbh.ExecuteNonQuery(transaction, CommandType.Text, sqlText, sqlParams);
				}
				// Read after ExecuteNonQuery returns, by position, so reordering the array would
				// change which value is read. The cast expects an int, so a null value would throw
				// an InvalidCastException that the DbException catch does not wrap.
				output = (int) sqlParams[1].Value;
			}
			catch (DbException e)
			{
				throw new Exception("Failed to insert new cost center setup.", e);
			}
			Log.TraceExit(output);
			return output;
		}

		/// <summary>
		/// Updates an existing CostCenterSetup in the database.
		/// </summary>
		/// <param name="cargo">The CostCenterSetup to edit</param>
		/// <param name="transaction">The transaction(or null) to use when performing the query</param>
		public int UpdateCostCenterSetup(CostCenterSetupCargo cargo, ITransactionHelper transaction)
		{
			// Renames a setup by its number. The returned value is the number taken from the
			// cargo, not a row count, so it is the same whether or not a row matched.
			Log.TraceEntry(new object[] {cargo,transaction});
			IDataHelper dbh = DataHelper.GetDataHelperObject();
			IDataReader reader = null;

			int returnValue;
			string sqlText = "update ksted_oppsett set"+
							" ks_o_navn = "+DataHelper.GetParameterName("CostCenterSetupName")+							
							" where ks_o_nr = "+DataHelper.GetParameterName("CostCenterSetupID");
					
			try
			{
				IDataParameter[] sqlParams = new IDataParameter[]
					{
						DataHelper.GetParameter("CostCenterSetupName", 
						cargo.CostCenterSetupName),
						DataHelper.GetParameter("CostCenterSetupID", 
						cargo.CostCenterSetupID)
					};
				if (transaction == null)
				{
					// The update runs through ExecuteReader, so the returned reader has to be
					// closed in the finally block below.
					reader = dbh.ExecuteReader(
						CommandType.Text, 
						sqlText,
						sqlParams);
				}
				else
				{
					reader = dbh.ExecuteReader(
						transaction,
						CommandType.Text, 
						sqlText,
						sqlParams);
				}
				returnValue=cargo.CostCenterSetupID;
			}
			catch (DbException e)
			{
				throw new Exception("Failed to update the cost center Setup details", e);
			}
			finally
			{
				if (reader != null)
				{
					reader.Close();
				}
			}
			Log.TraceExit(returnValue);
			return returnValue;
		}

		/// <summary>
		/// Used to insert a new CostCenterLevel into the database.
		/// </summary>
		/// <param name="cargo">The CostCenterLevel to insert</param>
		/// <param name="transaction">The transaction(or null) to use when performing the query</param>
		public void NewCostCenterLevel(int costCenterSetupID,CostCenterLevelCargo cargo, ITransactionHelper transaction)
		{
			// Inserts a level under a setup, using the level number that the caller puts in the
			// cargo; nothing is generated or returned, and the affected row count goes only to the
			// trace log.
			Log.TraceEntry(new object[] { costCenterSetupID,cargo,transaction });
			IDataHelper dbh = DataHelper.GetDataHelperObject();
			int result;
			// The VALUES list follows the column list: level number, setup number, level name.
			string sqlText = "insert into ksted_nivaa"+
				" (ks_n_nivaa_nr, ks_n_oppsett_nr, ks_n_nivaa_navn)"+
				" values (" + DataHelper.GetParameterName("CostCenterLevelID") + "," +
				 DataHelper.GetParameterName("costCenterSetupID") + "," +
				DataHelper.GetParameterName("CostCenterLevelName") +
				") ";
			try
			{
				IDataParameter[] sqlParams = new IDataParameter[] {					
					DataHelper.GetParameter(
						"CostCenterLevelID",
						cargo.CostCenterLevelID),
						DataHelper.GetParameter(
						"costCenterSetupID",
						costCenterSetupID),
						DataHelper.GetParameter(
						"CostCenterLevelName",
						cargo.CostCenterLevelName)
				};
				if (transaction == null)
				{
					result = dbh.ExecuteNonQuery(CommandType.Text, sqlText, sqlParams);
				}
				else
				{
					result = dbh.ExecuteNonQuery(transaction, CommandType.Text, sqlText, sqlParams);
				}
				
			}
			catch (DbException e)
			{
				throw new Exception("Failed to insert the cost center level details", e);
			}
			Log.TraceExit(result);
		}

		public int GetCostCenterSetupFromCostCenterId(
			 long costCenterId,
			 ITransactionHelper transaction)
		{
			// Looks up the setup number stored on one kostnadssted row, found by its ks_id. This
			// method has no try/catch, so database errors reach the caller as the raw DbException.
			Log.TraceEntry(new object[] { costCenterId, transaction });
			IDataHelper dbh = DataHelper.GetDataHelperObject();
			IDataParameter[] sqlParams = new IDataParameter[]
					{
						DataHelper.GetParameter(
						"costCenterId", 
						costCenterId)
					};
			string sqlText = "SELECT ks_oppsett_nr FROM kostnadssted WHERE " +
						"ks_id=" + DataHelper.GetParameterName(
						"costCenterId");

			// Kept as object because the scalar may be a number or null-like; the conversion
			// happens only on return.
			object returnValue;
			if (transaction == null)
			{
				returnValue = dbh.ExecuteScalar(
					CommandType.Text, 
					sqlText, 
					sqlParams);
			}
			else
			{
				returnValue = dbh.ExecuteScalar(
					transaction, 
					CommandType.Text, 
					sqlText, 
					sqlParams);
			}
			// The raw scalar is logged before conversion; the int returned is whatever
			// DataHelper.Null2IntMin gives for it.
			Log.TraceExit(returnValue);
			return DataHelper.Null2IntMin(returnValue);
		}

		public void UpdateCostCenterLevel(int costCenterSetupID, CostCenterLevelCargo cargo, ITransactionHelper transaction)
		{
			// Renames one level, found by setup and level number together; the level number itself
			// is never changed. A pair that does not exist updates zero rows without an error, and
			// the count is only logged.
			Log.TraceEntry(new object[] { costCenterSetupID, cargo, transaction });
			IDataHelper dbh = DataHelper.GetDataHelperObject();
			int result;
			string sqlText = "update ksted_nivaa"+
				" set ks_n_nivaa_navn=" + DataHelper.GetParameterName("CostCenterLevelName")+
				" where ks_n_oppsett_nr=" + DataHelper.GetParameterName("costCenterSetupID") + 
				" and ks_n_nivaa_nr=" +
				DataHelper.GetParameterName("CostCenterLevelID") +
				" ";
			try
			{
				IDataParameter[] sqlParams = new IDataParameter[] {					
					DataHelper.GetParameter(
						"CostCenterLevelName",
						cargo.CostCenterLevelName),
						DataHelper.GetParameter(
						"costCenterSetupID",
						costCenterSetupID),
						DataHelper.GetParameter(
						"CostCenterLevelID",
						cargo.CostCenterLevelID)
				};
				if (transaction == null)
				{
					result = dbh.ExecuteNonQuery(CommandType.Text, sqlText, sqlParams);
				}
				else
				{
					result = dbh.ExecuteNonQuery(transaction, CommandType.Text, sqlText, sqlParams);
				}

			}
			catch (DbException e)
			{
				throw new Exception("Failed to update the cost center level data", e);
			}
			Log.TraceExit(result);
		}

		public void NewCostCenterLevelData(int costCenterSetupID, int costCenterLevelID, CostCenterLevelDataCargo cargo, ITransactionHelper transaction)
		{
			// Inserts one data item under a level of a setup and returns nothing; the affected row
			// count is only logged.
			Log.TraceEntry(new object[] { costCenterSetupID, costCenterLevelID, cargo, transaction });
			IDataHelper dbh = DataHelper.GetDataHelperObject();
			int result;
			// The VALUES list follows the column list: data number, level, setup, name. The data
			// number comes from the cargo, so the caller chooses it.
			string sqlText = "insert into ksted_data (ks_d_data_nr, ks_d_nivaa_nr, ks_d_oppsett_nr, ks_d_data_navn)"+
				" values (" + DataHelper.GetParameterName("CostCenterLevelDataId") + "," +
				DataHelper.GetParameterName("costCenterLevelID") + "," +
				DataHelper.GetParameterName("costCenterSetupID") + "," +
				DataHelper.GetParameterName("CostCenterLevelDataName") +
				") ";
			try
			{
				IDataParameter[] sqlParams = new IDataParameter[] {					
					DataHelper.GetParameter(
						"CostCenterLevelDataId",
						cargo.CostCenterLevelDataId),
						DataHelper.GetParameter(
						"costCenterLevelID",
						costCenterLevelID),
						DataHelper.GetParameter(
						"costCenterSetupID",
						costCenterSetupID),
						DataHelper.GetParameter(
						"CostCenterLevelDataName",
						cargo.CostCenterLevelDataName)
				};
				if (transaction == null)
				{
					result = dbh.ExecuteNonQuery(CommandType.Text, sqlText, sqlParams);
				}
				else
				{
					result = dbh.ExecuteNonQuery(transaction, CommandType.Text, sqlText, sqlParams);
				}

			}
			catch (DbException e)
			{
				throw new Exception("Failed to insert cost center level data", e);
			}
			Log.TraceExit(result);
		}

		public void UpdateCostCenterLevelData(int costCenterSetupID, int costCenterLevelID, CostCenterLevelDataCargo cargo, ITransactionHelper transaction)
		{
			// Renames one data item identified by all three of data number, level and setup. A
			// missing item updates zero rows and raises nothing.
			Log.TraceEntry(new object[] { costCenterSetupID, costCenterLevelID, cargo, transaction });
			IDataHelper dbh = DataHelper.GetDataHelperObject();
			int result;
			string sqlText = "update ksted_data set " +
				" ks_d_data_navn =" + DataHelper.GetParameterName("CostCenterLevelDataName")+
				" where ks_d_data_nr=" + DataHelper.GetParameterName("CostCenterLevelDataId") +
				" and ks_d_nivaa_nr=" + DataHelper.GetParameterName("costCenterLevelID") +
				" and " +
				" ks_d_oppsett_nr=" + DataHelper.GetParameterName("costCenterSetupID") +	" ";
				
			try
			{
				IDataParameter[] sqlParams = new IDataParameter[] {					
					DataHelper.GetParameter(
						"CostCenterLevelDataName",
						cargo.CostCenterLevelDataName),
						DataHelper.GetParameter(
						"CostCenterLevelDataId",
						cargo.CostCenterLevelDataId),
						DataHelper.GetParameter(
						"costCenterLevelID",
						costCenterLevelID),
						DataHelper.GetParameter(
						"costCenterSetupID",
						costCenterSetupID)
				};
				if (transaction == null)
				{
					result = dbh.ExecuteNonQuery(CommandType.Text, sqlText, sqlParams);
				}
				else
				{
					result = dbh.ExecuteNonQuery(transaction, CommandType.Text, sqlText, sqlParams);
				}
			}
			catch (DbException e)
			{
				throw new Exception("Failed to update cost center level data", e);
			}
			Log.TraceExit(result);
		}
		/// <summary>
		/// Deletes the setup row with the given number and returns the affected row count, 0 when
		/// no row matched. Only ksted_oppsett is touched; DeleteCostCenterLevel and
		/// DeleteCostCenterLevelData clear a whole setup's levels and data when they are called
		/// with a type other than Level or Data.
		/// </summary>
		public int DeleteCostCenterSetup(int costCenterSetupID,ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] {costCenterSetupID,transaction});
			IDataHelper dbh = DataHelper.GetDataHelperObject();
			int result;
			string sqlText = "Delete FROM ksted_oppsett where"+
				" ks_o_nr = " + DataHelper.GetParameterName("costCenterSetupID");
			
			try
			{
				IDataParameter[] sqlParams = new IDataParameter[] {					
					DataHelper.GetParameter(
						"costCenterSetupID",
						costCenterSetupID)						
				};
				if (transaction == null)
				{
					result = dbh.ExecuteNonQuery(CommandType.Text, sqlText, sqlParams);
				}
				else
				{
					result = dbh.ExecuteNonQuery(transaction, CommandType.Text, sqlText, sqlParams);
				}
			}
			catch (DbException e)
			{
				throw new Exception("Failed to delete the cost center Setup details", e);
			}
			Log.TraceExit(result);
			return result;
		}
		/// <summary>
		/// Deletes either one level or every level of a setup, chosen by type, and returns the
		/// affected row count.
		/// </summary>
		public int DeleteCostCenterLevel(int type, int costCenterSetupID, int costCenterLevelID, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { type, costCenterSetupID, costCenterLevelID, transaction });
			IDataHelper dbh = DataHelper.GetDataHelperObject();
			int result;
			StringBuilder sqlText = new StringBuilder("Delete FROM ksted_nivaa " + 
				" where ks_n_oppsett_nr  = " + DataHelper.GetParameterName("costCenterSetupID") + " ");
			try
			{
				IDataParameter[] sqlParams;
				// Example: type Level with setup 3 and level 2 removes only level 2 of setup 3.
				// Any other type ignores costCenterLevelID and removes every level of setup 3.
				if (type == (Int32)CostCenterSetupEnum.Level)
				{
					sqlText.Append(" and ks_n_nivaa_nr=" + DataHelper.GetParameterName("costCenterLevelID") + " ");
					 sqlParams = new IDataParameter[] {					
					DataHelper.GetParameter(
						"costCenterSetupID",
						costCenterSetupID),
						DataHelper.GetParameter("costCenterLevelID",costCenterLevelID)						
				};
				}
				else
				{
					 // Binds only the setup parameter, matching the query that was left without
					 // the level filter.
					 sqlParams = new IDataParameter[] {					
					DataHelper.GetParameter(
						"costCenterSetupID",
						costCenterSetupID)								
				};
				}


				
				if (transaction == null)
				{
					result = dbh.ExecuteNonQuery(CommandType.Text, sqlText.ToString(), sqlParams);
				}
				else
				{
					result = dbh.ExecuteNonQuery(transaction, CommandType.Text, sqlText.ToString(), sqlParams);
				}
			}
			catch (DbException e)
			{
				throw new Exception("Failed to delete the cost center level details", e);
			}
			Log.TraceExit(result);
			return result;
		}
		/// <summary>
		/// Has the same shape as DeleteCostCenterLevel, for ksted_data. Type Data removes one item
		/// found by setup, level and data number. Any other type removes every data item of the
		/// setup across all its levels and ignores costCenterLevelID and dataNr.
		/// </summary>
		public int DeleteCostCenterLevelData(int type, int costCenterSetupID, int costCenterLevelID, string dataNr, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { type, costCenterSetupID, costCenterLevelID, dataNr, transaction });
			IDataHelper dbh = DataHelper.GetDataHelperObject();
			int result;
			StringBuilder sqlText = new StringBuilder("Delete FROM ksted_data" +
				" where ks_d_oppsett_nr  = " + DataHelper.GetParameterName("costCenterSetupID") + " ");			
			try
			{
				IDataParameter[] sqlParams;
				// Example: type Data with setup 3, level 2 and "A10" removes at most that one key;
				// type Setup with setup 3 removes all of setup 3's data rows.
				if (type == (Int32)CostCenterSetupEnum.Data)
				{
					sqlText.Append(" and ks_d_nivaa_nr=" + DataHelper.GetParameterName("costCenterLevelID") + "  and ks_d_data_nr =" +
						DataHelper.GetParameterName("dataNr") + " ");
					sqlParams = new IDataParameter[] {					
					DataHelper.GetParameter(
						"costCenterSetupID",
						costCenterSetupID),
						DataHelper.GetParameter("costCenterLevelID",costCenterLevelID),
						DataHelper.GetParameter("dataNr",dataNr)
				};
				}
				else 
				{
					sqlParams = new IDataParameter[] {					
					DataHelper.GetParameter(
						"costCenterSetupID",
						costCenterSetupID)						
				};
				}
						
				// sqlText is turned into a string only here, after the optional filters have been
				// appended.
				if (transaction == null)
				{
					result = dbh.ExecuteNonQuery(CommandType.Text, sqlText.ToString(), sqlParams);
				}
				else
				{
					result = dbh.ExecuteNonQuery(transaction, CommandType.Text, sqlText.ToString(), sqlParams);
				}
			}
			catch (DbException e)
			{
				throw new Exception("Failed to delete the cost center level data details", e);
			}
			Log.TraceExit(result);
			return result;
		}

	}
}
