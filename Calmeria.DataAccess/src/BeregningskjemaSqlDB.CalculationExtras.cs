/*
 * Reads and writes rows for the CalculationExtras and CalculationExtraReduced tables, and answers
 * whether calculation extras or calculation forms are still referenced elsewhere. Each method
 * follows the same path: trace entry, fetch a fresh IDataHelper, bind values under names that
 * DataHelper.GetParameterName turns into SQL placeholders, run the text command either standalone
 * or inside the caller's transaction, then trace exit. Inserts return the new identity through an
 * output parameter, deletes return affected-row counts, the Check methods turn a COUNT(*) into a
 * bool, and the List methods copy rows into lists. The methods keep no state of their own between
 * calls.
 */
namespace Calmeria.DataAccess
{
    using Calmeria.Cargo;
    using Calmeria.Cargo.Beregning;

    using SupportLibrary.Data;
    using SupportLibrary.Logging;
    
    using System;
    using System.Collections.Generic;
    using System.Data;

    public partial class BeregningskjemaSqlDB    :   AbstractDataAccess
    {
		#region Methods

		/// <summary>
		/// You can add a new record in the CalculationExtras table using this method.
		/// </summary>
		/// <param name="cargo">CalculationExtrasCargo</param>
		/// <param name="transaction">ITransactionHelper</param>
		public int NewCalculationExtras(CalculationExtrasCargo cargo, ITransactionHelper transaction)
		{
			// Paired with Log.TraceExit before the return; if the execute call throws, the
			// exception propagates and the exit trace is not written.
			Log.TraceEntry(cargo, transaction);
						
			// A helper is obtained on every call rather than kept on the instance, so the methods
			// do not depend on each other's calls.
			IDataHelper dataHelper = DataHelper.GetDataHelperObject();
			
			// Placeholders are matched to these entries by name, but the output value is read back
			// by position, so the "output" entry must stay last. Adding a parameter before it
			// changes the index used below.
			IDataParameter[] parameters = new IDataParameter[]
			{
				DataHelper.GetParameter("CalculationExtraName", cargo.CalculationExtraName),
				DataHelper.GetParameter("CategoryNr", DataHelper.IntMin2inull(cargo.CategoryNr)),
				DataHelper.GetParameter("CalculationExtraParam1", DataHelper.DoubleMinToDBNull(cargo.CalculationExtraParam1)),
				DataHelper.GetParameter("CalculationExtraParam2", DataHelper.DoubleMinToDBNull(cargo.CalculationExtraParam2)),
				DataHelper.GetParameter("CalculationExtraFromTime1", DataHelper.DateTime2dbDateTimeFormat(cargo.CalculationExtraFromTime1)),
				DataHelper.GetParameter("CalculationExtraToTime1", DataHelper.DateTime2dbDateTimeFormat(cargo.CalculationExtraToTime1)),
				DataHelper.GetParameter("CalculationExtraFromTime2", DataHelper.DateTime2dbDateTimeFormat(cargo.CalculationExtraFromTime2)),
				DataHelper.GetParameter("CalculationExtraToTime2", DataHelper.DateTime2dbDateTimeFormat(cargo.CalculationExtraToTime2)),
				DataHelper.GetParameter("CalculationExtraFromTime3", DataHelper.DateTime2dbDateTimeFormat(cargo.CalculationExtraFromTime3)),
				DataHelper.GetParameter("CalculationExtraToTime3", DataHelper.DateTime2dbDateTimeFormat(cargo.CalculationExtraToTime3)),
				DataHelper.GetParameter("CalculationExtraFromTime4", DataHelper.DateTime2dbDateTimeFormat(cargo.CalculationExtraFromTime4)),
				DataHelper.GetParameter("CalculationExtraToTime4", DataHelper.DateTime2dbDateTimeFormat(cargo.CalculationExtraToTime4)),
				DataHelper.GetParameter("CalculationExtraFromTime5", DataHelper.DateTime2dbDateTimeFormat(cargo.CalculationExtraFromTime5)),
				DataHelper.GetParameter("CalculationExtraToTime5", DataHelper.DateTime2dbDateTimeFormat(cargo.CalculationExtraToTime5)),
				DataHelper.GetParameter("CalculationExtraDayNr1", DataHelper.IntMin2inull(cargo.CalculationExtraDayNr1)),
				DataHelper.GetParameter("CalculationExtraDayNr2", DataHelper.IntMin2inull(cargo.CalculationExtraDayNr2)),
				DataHelper.GetParameter("CalculationExtraDayNr3", DataHelper.IntMin2inull(cargo.CalculationExtraDayNr3)),
				DataHelper.GetParameter("CalculationExtraDayNr4", DataHelper.IntMin2inull(cargo.CalculationExtraDayNr4)),
				DataHelper.GetParameter("CalculationExtraDayNr5", DataHelper.IntMin2inull(cargo.CalculationExtraDayNr5)),
				DataHelper.GetParameter("CalculationExtraAll", DataHelper.IntMin2inull(cargo.CalculationExtraAll)),
				DataHelper.GetParameter("CalculationExtraDayType", DataHelper.IntMin2inull(cargo.CalculationExtraDayType)),
				DataHelper.GetParameter("CalculationExtraMonday", DataHelper.IntMin2inull(cargo.CalculationExtraMonday)),
				DataHelper.GetParameter("CalculationExtraTuesday", DataHelper.IntMin2inull(cargo.CalculationExtraTuesday)),
				DataHelper.GetParameter("CalculationExtraWednesday", DataHelper.IntMin2inull(cargo.CalculationExtraWednesday)),
				DataHelper.GetParameter("CalculationExtraThursday", DataHelper.IntMin2inull(cargo.CalculationExtraThursday)),
				DataHelper.GetParameter("CalculationExtraFriday", DataHelper.IntMin2inull(cargo.CalculationExtraFriday)),
				DataHelper.GetParameter("CalculationExtraSaturday", DataHelper.IntMin2inull(cargo.CalculationExtraSaturday)),
				DataHelper.GetParameter("CalculationExtraSunday", DataHelper.IntMin2inull(cargo.CalculationExtraSunday)),
				DataHelper.GetParameter("ReplacedCategoryNr", DataHelper.IntMin2inull(cargo.ReplacedCategoryNr)),
                DataHelper.GetParameter("CalculationExtraParam5", DataHelper.DoubleMinToDBNull(cargo.CalculationExtraParam5)),
				DataHelper.GetParameter("output", GeneralDbType.Int, 4, ParameterDirection.Output)
			};

			// Parameter names use the CalculationExtra prefix while the columns use
			// CalculationExtras; the names only need to match the array entries. Each column pairs
			// with the placeholder at the same position in the values list. The trailing SELECT
			// runs in the same batch, so SCOPE_IDENTITY gives the identity created by this insert
			// and not one from another scope.
			string sql =
                "insert into CalculationExtras(CalculationExtrasName,CategoryNr,CalculationExtrasParam1,CalculationExtrasParam2,CalculationExtrasFromTime1,CalculationExtrasToTime1,CalculationExtrasFromTime2,CalculationExtrasToTime2,CalculationExtrasFromTime3,CalculationExtrasToTime3,CalculationExtrasFromTime4,CalculationExtrasToTime4,CalculationExtrasFromTime5,CalculationExtrasToTime5,CalculationExtrasDayNr1,CalculationExtrasDayNr2,CalculationExtrasDayNr3,CalculationExtrasDayNr4,CalculationExtrasDayNr5,CalculationExtrasAll,CalculationExtrasDayType,CalculationExtrasMonday,CalculationExtrasTuesday,CalculationExtrasWednesday,CalculationExtrasThursday,CalculationExtrasFriday,CalculationExtrasSaturday,CalculationExtrasSunday,ReplacedCategoryNr,CalculationExtrasParam5) " +
                    "values (" + DataHelper.GetParameterName("CalculationExtraName") +
                    "," + DataHelper.GetParameterName("CategoryNr") +
                    "," + DataHelper.GetParameterName("CalculationExtraParam1") +
                    "," + DataHelper.GetParameterName("CalculationExtraParam2") +
                    "," + DataHelper.GetParameterName("CalculationExtraFromTime1") +
                    "," + DataHelper.GetParameterName("CalculationExtraToTime1") +
                    "," + DataHelper.GetParameterName("CalculationExtraFromTime2") +
                    "," + DataHelper.GetParameterName("CalculationExtraToTime2") +
                    "," + DataHelper.GetParameterName("CalculationExtraFromTime3") +
                    "," + DataHelper.GetParameterName("CalculationExtraToTime3") +
                    "," + DataHelper.GetParameterName("CalculationExtraFromTime4") +
                    "," + DataHelper.GetParameterName("CalculationExtraToTime4") +
                    "," + DataHelper.GetParameterName("CalculationExtraFromTime5") +
                    "," + DataHelper.GetParameterName("CalculationExtraToTime5") +
                    "," + DataHelper.GetParameterName("CalculationExtraDayNr1") +
                    "," + DataHelper.GetParameterName("CalculationExtraDayNr2") +
                    "," + DataHelper.GetParameterName("CalculationExtraDayNr3") +
                    "," + DataHelper.GetParameterName("CalculationExtraDayNr4") +
                    "," + DataHelper.GetParameterName("CalculationExtraDayNr5") +
                    "," + DataHelper.GetParameterName("CalculationExtraAll") +
                    "," + DataHelper.GetParameterName("CalculationExtraDayType") +
                    "," + DataHelper.GetParameterName("CalculationExtraMonday") +
                    "," + DataHelper.GetParameterName("CalculationExtraTuesday") +                    
                    "," + DataHelper.GetParameterName("CalculationExtraWednesday") +
                    "," + DataHelper.GetParameterName("CalculationExtraThursday") +
                    "," + DataHelper.GetParameterName("CalculationExtraFriday") +
                    "," + DataHelper.GetParameterName("CalculationExtraSaturday") +
                    "," + DataHelper.GetParameterName("CalculationExtraSunday") +
                    "," + DataHelper.GetParameterName("ReplacedCategoryNr") +
                    "," + DataHelper.GetParameterName("CalculationExtraParam5") + ") " +
                    "SELECT " +DataHelper.GetParameterName("output") +" = SCOPE_IDENTITY()";

			// With no transaction the helper runs the command on its own. Otherwise the insert
			// joins the caller's transaction and commits or rolls back with the rest of it.
			if (transaction == null)
            {
				dataHelper.ExecuteNonQuery(System.Data.CommandType.Text, sql, parameters);
            }
			else
            {
				dataHelper.ExecuteNonQuery(transaction, System.Data.CommandType.Text, sql, parameters);
            }

			// Index 30 is the 31st array entry, "output". Counting from CalculationExtraName at 0,
			// the fourteen time values take 4 to 13, the day and weekday fields 14 to 27,
			// ReplacedCategoryNr 28 and Param5 29. The cast expects the provider to have filled
			// the output value as an int.
			int retVal = (int)parameters[30].Value;

			Log.TraceExit(retVal);

			return retVal;
		} // NewCalculationExtras


		/// <summary>
		/// You can delete a specific calculationExtras from the table by using this method.
		/// </summary>
		/// <param name="calculationExtrasId">CalculationExtras Id</param>        
		/// <param name="transaction">ITransactionHelper</param>
		public int DeleteCalculationExtras(int calculationExtrasId, ITransactionHelper transaction)
		{
			// Removes only the CalculationExtras row. Rows in CalculationExtraReduced that carry
			// the same CalculationExtrasID are removed separately by
			// DeleteCalculationExtraReducedByCalculationExtraId.
			Log.TraceEntry(calculationExtrasId, transaction);
			
			IDataHelper dataHelper = DataHelper.GetDataHelperObject();
			IDataReader dataReader = null;
			// Assigned only inside the try block. It is read afterwards only when no exception was
			// thrown, which satisfies definite assignment.
			int retVal;

			string sql =
				"Delete from CalculationExtras where CalculationExtrasID=" + DataHelper.GetParameterName("calculationExtrasId");

			try
			{
				IDataParameter[] parameters = new IDataParameter[]
				{
					DataHelper.GetParameter("calculationExtrasId", calculationExtrasId)	
				};
                
                // The DELETE returns no result set, so the reader is used only for its
                // RecordsAffected count.
                dataReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, sql, parameters)
                                                 : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
				
				// Gives the number of deleted rows, for example 1 when a row has this id and 0
				// when none does.
				retVal = dataReader.RecordsAffected;
			}
			finally
			{
				// If ExecuteReader itself throws, dataReader is still null and nothing is closed.
				// If a later step throws, the reader is closed before the exception leaves the
				// method.
				if (dataReader != null)
					dataReader.Close();
			}
			Log.TraceExit(retVal);
			return retVal;
		} // DeleteCalculationExtras


		/// <summary>
		/// You can update calculationExtrasReduced record by passing the calculationExtrasReduced cargo.
		/// </summary>
		/// <param name="cargo">CalculationExtrasReducedCargo</param>
		/// <param name="transaction">ITransactionHelper</param>
		public void UpdateCalculationExtraReduced(CalculationExtraReducedCargo cargo, ITransactionHelper transaction)
		{
			Log.TraceEntry(cargo, transaction);

			IDataHelper dataHelper = DataHelper.GetDataHelperObject();
			IDataReader dataReader = null;

			// Both CalculationExtrasID and CategoryNr are overwritten on the row whose
			// CalculationExtraReducedID matches.
			string sql =
				"update CalculationExtraReduced set CalculationExtrasID=" + DataHelper.GetParameterName("CalculationExtrasID") +
                ",CategoryNr=" + DataHelper.GetParameterName("CategoryNr") +
				" where CalculationExtraReducedID=" + DataHelper.GetParameterName("CalculationExtraReducedID");

			try
			{
				// The two SET values go through DataHelper.IntMin2inull, while the key in the
				// WHERE clause is bound exactly as given.
				IDataParameter[] parameters = new IDataParameter[]
				{
                    DataHelper.GetParameter("CalculationExtrasID", DataHelper.IntMin2inull(cargo.CalculationExtrasID)),
                    DataHelper.GetParameter("CategoryNr", DataHelper.IntMin2inull(cargo.CategoryNr)),
					DataHelper.GetParameter("CalculationExtraReducedID", cargo.CalculationExtraReducedID)
				};
			
				// The reader only executes the UPDATE, and RecordsAffected is never read. An id
				// that matches no row therefore finishes without any signal to the caller.
				if (transaction == null)
                {
					dataReader = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
                }
				else
                {
					dataReader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                }
			}
			finally
			{
				if (dataReader != null)
					dataReader.Close();
			}
			
			// Logged without a value because the method returns nothing.
			Log.TraceExit();
		} // UpdateCalculationExtraReduced


		/// <summary>
		/// You can add a new record in the CalculationExtrasReduced table using this method.
		/// </summary>
		/// <param name="cargo">CalculationExtrasReducedCargo</param>
		/// <param name="transaction">ITransactionHelper</param>
		public int NewCalculationExtraReduced(CalculationExtraReducedCargo cargo, ITransactionHelper transaction)
		{
			Log.TraceEntry(cargo, transaction);
						
			IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // "output" is the third entry, so its value is read back from index 2 after execution.
            IDataParameter[] parameters = new IDataParameter[]
            {
                DataHelper.GetParameter("CalculationExtrasID", DataHelper.IntMin2inull(cargo.CalculationExtrasID)),
                DataHelper.GetParameter("CategoryNr", DataHelper.IntMin2inull(cargo.CategoryNr)),
                DataHelper.GetParameter("output", GeneralDbType.Int, 4, ParameterDirection.Output)				
            };

			// The SELECT after the insert stores SCOPE_IDENTITY in the output parameter within the
			// same batch, as in NewCalculationExtras.
			string sql =
				"insert into CalculationExtraReduced(CalculationExtrasID,CategoryNr) " +
				"values (" + DataHelper.GetParameterName("CalculationExtrasID") +
                "," + DataHelper.GetParameterName("CategoryNr") +
				") SELECT " +DataHelper.GetParameterName("output") +" = SCOPE_IDENTITY()";

			// Passing the caller's transaction lets this insert run in the same unit of work as an
			// insert of the parent CalculationExtras row.
			if (transaction == null)
            {
				dataHelper.ExecuteNonQuery(System.Data.CommandType.Text, sql, parameters);
            }
			else
            {
				dataHelper.ExecuteNonQuery(transaction, System.Data.CommandType.Text, sql, parameters);
            }

			// For example, if the table's last identity was 41, the new row gets 42, and 42 comes
			// back through parameters[2].
			int retVal = (int)parameters[2].Value;

			Log.TraceExit(retVal);

			return retVal;
		} // NewCalculationExtraReduced


		/// <summary>
		/// You can delete a specific calculationExtrasReduced from the table by using this method.
		/// </summary>
		/// <param name="calculationExtraReducedId">CalculationExtrasReduced Id</param>        
		/// <param name="transaction">ITransactionHelper</param>
		public int DeleteCalculationExtraReduced(int calculationExtraReducedId, ITransactionHelper transaction)
		{
			// Deletes a single CalculationExtraReduced row chosen by its own key. To delete every
			// row linked to one calculation extra, use
			// DeleteCalculationExtraReducedByCalculationExtraId.
			Log.TraceEntry(calculationExtraReducedId, transaction);
			
			IDataHelper dataHelper = DataHelper.GetDataHelperObject();
			IDataReader dataReader = null;
			int retVal;

			string sql =
				"Delete from CalculationExtraReduced where CalculationExtraReducedID=" + DataHelper.GetParameterName("calculationExtraReducedId");

			try
			{
				IDataParameter[] parameters = new IDataParameter[]
				{
					DataHelper.GetParameter("calculationExtraReducedId", calculationExtraReducedId)	
				};
                
                dataReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, sql, parameters)
                                                 : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
				
				// Returns 1 when the row existed and 0 when it did not.
				retVal = dataReader.RecordsAffected;
			}
			finally
			{
				// Closed in finally so the reader is released even if reading the count throws.
				if (dataReader != null)
					dataReader.Close();
			}
			Log.TraceExit(retVal);
			return retVal;
		} // DeleteCalculationExtraReduced


        /// <summary>
        /// Check if CalculationExtraName already exists which is passed.
        /// </summary>
        /// <param name="nr">CalculationExtra Id</param>                
        /// <param name="name">CalculationExtra name</param>        
        /// <param name="transaction">ITransactionHelper</param>
        /// <returns>Boolean</returns>
        public bool CheckIfCalculationExtrasNameExist(int nr, string name, ITransactionHelper transaction)
        {
            Log.TraceEntry(nr, name, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();          

            // Bound by name, so the order of these two entries does not matter to the SQL.
            IDataParameter[] parameters = new IDataParameter[]
            {
                DataHelper.GetParameter("name", name),             
                DataHelper.GetParameter("nr", nr)
            };

            // Leaves out the row with id nr, so an existing record being renamed or saved again
            // does not count as a clash with itself.
            string commandString =
                    "SELECT COUNT(*) " +
                    "FROM CalculationExtras " +
                    "WHERE CalculationExtrasName =" + DataHelper.GetParameterName("name") + 
                    " and CalculationExtrasID<>" + DataHelper.GetParameterName("nr");

            // Example: if a row has id 5 and name "A", nr 5 with name "A" gives COUNT 0 and
            // returns false, while nr 7 with name "A" gives COUNT 1 and returns true.
            // Convert.ToInt32 turns the scalar into an int before comparing with zero.
            bool retVal = Convert.ToInt32(transaction == null ? dataHelper.ExecuteScalar(CommandType.Text, commandString, parameters)
                                              : dataHelper.ExecuteScalar(transaction, CommandType.Text, commandString, parameters)) != 0;

            Log.TraceExit(retVal);
            return retVal;
       
        }  // CheckIfCalculationExtrasNameExist

         /// <summary>
        /// Check if CalculationExtra already Exists in CalculationExtraReduced.
        /// </summary>
        /// <param name="hellidagsTypeNr">CalculationExtra Id</param>                        
        /// <param name="transaction">ITransactionHelper</param>
        /// <returns>Boolean</returns>
        public bool CheckIfCalculationExtrasInCalculationExtraReduced(int hellidagsTypeNr, ITransactionHelper transaction)
        {
            // hellidagsTypeNr holds a CalculationExtras id and is compared with
            // CalculationExtraReduced.CalculationExtrasId.
            Log.TraceEntry(hellidagsTypeNr, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();          

            IDataParameter[] parameters = new IDataParameter[]
            {
                DataHelper.GetParameter("hellidagsTypeNr", hellidagsTypeNr)             
            };

            string commandString =
                    "SELECT COUNT(*) " +
                    "FROM CalculationExtraReduced " +
                    "WHERE CalculationExtrasId = " + DataHelper.GetParameterName("hellidagsTypeNr") + " ";                    

            // Returns true as soon as at least one CalculationExtraReduced row references the id,
            // for example a count of 2.
            bool retVal = Convert.ToInt32(transaction == null ? dataHelper.ExecuteScalar(CommandType.Text, commandString, parameters)
                                              : dataHelper.ExecuteScalar(transaction, CommandType.Text, commandString, parameters)) != 0;

            Log.TraceExit(retVal);
            return retVal;
       
        }  // CheckIfCalculationExtrasInCalculationExtraReduced


        /// <summary>
        /// Check if CalculationExtra is used in table ber_tillegg.
        /// </summary>
        /// <param name="hellidagsTypeNr">CalculationExtra Id</param>                        
        /// <param name="transaction">ITransactionHelper</param>
        /// <returns>Boolean</returns>
        public bool CheckIfCalculationExtrasUsedByCalculationForm(int hellidagsTypeNr, ITransactionHelper transaction)
        {
            // Same pattern as the previous check, but it counts rows in ber_tillegg that reference
            // the calculation extra id.
            Log.TraceEntry(hellidagsTypeNr, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();          

            IDataParameter[] parameters = new IDataParameter[]
            {
                DataHelper.GetParameter("hellidagsTypeNr", hellidagsTypeNr)             
            };

            string commandString =
                    "SELECT COUNT(*) " +
                    "FROM ber_tillegg " +
                    "WHERE CalculationExtrasId = " + DataHelper.GetParameterName("hellidagsTypeNr") + " ";                    

            // Returns true when any ber_tillegg row has this CalculationExtrasId, and false when
            // the count is 0.
            bool retVal = Convert.ToInt32(transaction == null ? dataHelper.ExecuteScalar(CommandType.Text, commandString, parameters)
                                              : dataHelper.ExecuteScalar(transaction, CommandType.Text, commandString, parameters)) != 0;

            Log.TraceExit(retVal);
            return retVal;
       
        } // CheckIfCalculationExtrasUsedByCalculationForm

        /// <summary>
        /// Check if CalculationForm is Used in kal_syklus.
        /// </summary>
        /// <param name="calculationFormId">CalculationForm Id</param>
        /// <param name="transaction">ITransactionHelper</param>
        /// <returns>Boolean</returns>
        public bool CheckIfCalculationFormUsedByCalenderCycles(int calculationFormId, ITransactionHelper transaction)
        {
            Log.TraceEntry(calculationFormId, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // The same id is bound twice under two names, so each placeholder in the OR condition
            // has its own parameter.
            IDataParameter[] parameters = new IDataParameter[]
            {
                DataHelper.GetParameter("calculationFormId", calculationFormId),
                DataHelper.GetParameter("calculationFormId1", calculationFormId)
            };

            // A cycle counts when the form appears in either skjema_nr or skjema_nr_prod.
            // kal_syklus is not among the tables that ListCalculationFormsInUse reads, so this is
            // checked separately.
            string commandString =
                    "SELECT COUNT(*) " +
                    "FROM kal_syklus " +
                    "WHERE skjema_nr= " + DataHelper.GetParameterName("calculationFormId") +
                    " or skjema_nr_prod=" + DataHelper.GetParameterName("calculationFormId1");

            // Example: a single cycle row with skjema_nr 4 and skjema_nr_prod 9 makes the check
            // true for both 4 and 9.
            bool retVal = Convert.ToInt32(transaction == null ? dataHelper.ExecuteScalar(CommandType.Text, commandString, parameters)
                                              : dataHelper.ExecuteScalar(transaction, CommandType.Text, commandString, parameters)) != 0;

            Log.TraceExit(retVal);
            return retVal;

        }  // CheckIfCalculationFormUsedByCalenderCycles

         /// <summary>
        /// Check if CalculationForm is Used in kal_hell_skift.
        /// </summary>
        /// <param name="calculationFormId">CalculationForm Id</param>
        /// <param name="transaction">ITransactionHelper</param>
        /// <returns>Boolean</returns>
        public bool CheckIfCalculationFormUsedByCalenderHolydaysshift(int calculationFormId, ITransactionHelper transaction)
        {
            Log.TraceEntry(calculationFormId, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // Two names with the same value, one for each column in the OR condition.
            IDataParameter[] parameters = new IDataParameter[]
            {
                DataHelper.GetParameter("calculationFormId", calculationFormId),
                DataHelper.GetParameter("calculationFormId1", calculationFormId)
            };

            // Both til_skjema_nr and fra_skjema_nr are checked here, matching the columns that
            // ListCalculationFormsInUse includes for this table.
            string commandString =
                    "SELECT COUNT(*) " +
                    "FROM kal_hell_skift " +
                    "WHERE til_skjema_nr= " + DataHelper.GetParameterName("calculationFormId") +
                    " or fra_skjema_nr=" + DataHelper.GetParameterName("calculationFormId1") + " ";

            // True when any kal_hell_skift row names the form as either source or target.
            bool retVal = Convert.ToInt32(transaction == null ? dataHelper.ExecuteScalar(CommandType.Text, commandString, parameters)
                                              : dataHelper.ExecuteScalar(transaction, CommandType.Text, commandString, parameters)) != 0;

            Log.TraceExit(retVal);
            return retVal;

        }  // CheckIfCalculationFormUsedByCalenderHolydaysshift

        /// <summary>
        /// You can delete a specific calculationExtrasReduced from the calculationExtrasReduced table by using calculation extras id and transaction.
        /// </summary>
        /// <param name="calculationExtrasId">CalculationExtras Id</param>        
        /// <param name="transaction">ITransactionHelper</param>
        public int DeleteCalculationExtraReducedByCalculationExtraId(int calculationExtrasId, ITransactionHelper transaction)
        {
            // Unlike DeleteCalculationExtraReduced, this filters on the parent
            // CalculationExtrasID, so a single call can remove several rows.
            Log.TraceEntry(calculationExtrasId, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            int retVal;

            // Every CalculationExtraReduced row linked to the given calculation extra matches this
            // condition.
            string sql =
                "Delete from CalculationExtraReduced where CalculationExtrasID=" + DataHelper.GetParameterName("calculationExtrasId");

            try
            {
                IDataParameter[] parameters = new IDataParameter[]
				{
					DataHelper.GetParameter("calculationExtrasId", calculationExtrasId)	
				};

                dataReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, sql, parameters)
                                                 : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);

                // For example, 3 when three rows referenced the calculation extra, and 0 when none
                // did.
                retVal = dataReader.RecordsAffected;
            }
            finally
            {
                // Closed in finally, as in the other delete methods.
                if (dataReader != null)
                    dataReader.Close();
            }
            Log.TraceExit(retVal);
            return retVal;
        } // DeleteCalculationExtraReducedByCalculationExtraId

         /// <summary>
        /// Fetch all Calulation Times.
        /// </summary>        
        /// <param name="transaction">ITransactionHelper</param>
        /// <returns>CalculationTimesCargo</returns>
        public List<CalculationTimesCargo> ListCalculationTimes(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;

            // Stays empty when ber_tider has no rows, so the caller always gets a list and never
            // null.
            List<CalculationTimesCargo> retVal = new List<CalculationTimesCargo>();

            // Reads every column of ber_tider. The CalculationTimesReader wrapper picks the values
            // it needs, so columns added to the table do not change the result.
            const string commandString = "Select * from ber_tider";
            try
            {
                dataReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, commandString)
                                                 : dataHelper.ExecuteReader(transaction, CommandType.Text, commandString);
                // The wrapper is built once over the same IDataReader, and its properties are read
                // after each Read call.
                var reader = new Beregning.CalculationTimesReader(dataReader);
                while (dataReader.Read())
                {
                    // A new cargo is created for each row from the wrapper's current values, and
                    // the constructor arguments are passed in this fixed order.
                    CalculationTimesCargo cargo = new CalculationTimesCargo(reader.CalculationTimeFromTime, reader.TimeTypeNr,
                        reader.SchemaNr,
                        reader.CalculationTimeDayNumber,reader.CategoryNr,
                        reader.CalculationTimesName,reader.CalculationRoundingBefore,reader.CalculationRoundingAfter);
                    retVal.Add(cargo);
                }
            }
            finally
            {
                // The reader is closed whether the loop finishes or throws.
                if (dataReader != null)
                    dataReader.Close();
            }
            Log.TraceExit(retVal);
            return retVal;

        } // ListCalculationTimes

        /// <summary>
        /// Fetch all Calculation forms in use.
        /// </summary>        
        /// <param name="transaction">ITransactionHelper</param>
        /// <returns>List of CalculationForm numbers</returns>
        public List<long> ListCalculationFormsInUse(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;

            // Holds every distinct form number found across the referencing columns.
            List<long> retVal = new List<long>();
                        
            // UNION removes duplicates across all eight selects, so a form number used in several
            // columns or tables appears once. NULL also forms a single row, which is skipped
            // below. Only ansatt_dato, kalender_data, kal_hell and kal_hell_skift are read.
            const string commandString = "select distinct ansatt_dato_mskjema from ansatt_dato union select distinct ansatt_dato_pskjema from ansatt_dato union select distinct skjema_nr from kalender_data union select distinct skjema_nr_prod from kalender_data union select distinct skjema_nr from kal_hell union select distinct skjema_nr_prod from kal_hell union select distinct fra_skjema_nr from kal_hell_skift union select distinct til_skjema_nr from kal_hell_skift";
            
            try
            {
                dataReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, commandString)
                                                 : dataHelper.ExecuteReader(transaction, CommandType.Text, commandString);
                
                while (dataReader.Read())
                {
                    // Skips the NULL row that UNION yields when any of the columns contains NULL.
                    if (dataReader[0] != DBNull.Value)
                    {
                        // The value is parsed through its string form into a long, so integer
                        // columns of any width end up as long. Example: values 3, 3, NULL and 8
                        // across the columns give the list [3, 8].
                        retVal.Add(long.Parse(dataReader[0].ToString()));                           
                    }
                }
            }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }
            Log.TraceExit(retVal);
            return retVal;

        } // ListCalculationFormsInUse

		#endregion Methods
	}
}
