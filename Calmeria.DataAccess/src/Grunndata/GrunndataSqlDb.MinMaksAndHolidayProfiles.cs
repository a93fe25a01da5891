/*
 * Reads and writes min/max limit records (min_maks), break rules (pause_regel) and holiday
 * profiles (hell_profil with their kal_hell and kal_hell_skift rows) using parameterised SQL text
 * run through an IDataHelper fetched fresh in each method. Every method takes an optional
 * transaction: when it is null the statement runs on its own, otherwise it runs inside the
 * caller's transaction, so several of these calls can be grouped into one unit. Existence checks
 * count matching rows and report true for any nonzero count, and next-number methods read the
 * column maximum plus one. Readers are closed in finally blocks, and each method brackets its work
 * with trace entry and exit logging.
 */
namespace Calmeria.DataAccess.Grunndata
{
	using System;
    using System.Collections.Generic;
	using System.Data;

	using Calmeria.Cargo.Felles;
	using Calmeria.Cargo.Grunndata;
	using SupportLibrary.Data;
	using SupportLibrary.Logging;

	public partial class GrunndataSqlDb : AbstractDataAccess
	{
		/// <summary>
		/// Inserts one min_maks row and returns the affected-row count from ExecuteNonQuery,
		/// normally 1. The key is not generated here; it is whatever cargo.MinMaksNr holds, for
		/// example a number from GetNextAvailableMinMaksId.
		/// </summary>
		public Int32 NewMinMaks(MinMaksCargo cargo, ITransactionHelper transaction)
		{
			Log.TraceEntry(cargo, transaction);

			IDataHelper dh = DataHelper.GetDataHelperObject();

			// Each name here must match a GetParameterName call in the statement below, and each
			// cargo value passes through the DataHelper conversion used for its kind: numbers, the
			// name, or the DateTime limits formatted by DateTime2dbDateTimeFormat. Adding a column
			// means changing this array, the column list and the values list together.
			IDataParameter[] parameters =
				new IDataParameter[]
					{
						DataHelper.GetParameter("MinMaksNr",DataHelper.Null2IntMin(cargo.MinMaksNr))
						, DataHelper.GetParameter("MinMaksNavn",DataHelper.EmptyString2Null(cargo.MinMaksNavn))
						, DataHelper.GetParameter("MinBrukArbLengde",DataHelper.IntMin2inull(cargo.MinBrukArbLengde))
						, DataHelper.GetParameter("MaksBrukArbLengde",DataHelper.IntMin2inull(cargo.MaksBrukArbLengde))
						, DataHelper.GetParameter("MinNorm",DataHelper.DateTime2dbDateTimeFormat(cargo.MinNorm))
						, DataHelper.GetParameter("MaksNorm",DataHelper.DateTime2dbDateTimeFormat(cargo.MaksNorm))
						, DataHelper.GetParameter("MinOt1",DataHelper.DateTime2dbDateTimeFormat(cargo.MinOt1))
						, DataHelper.GetParameter("MaksOt1",DataHelper.DateTime2dbDateTimeFormat(cargo.MaksOt1))
						, DataHelper.GetParameter("MinOt2",DataHelper.DateTime2dbDateTimeFormat(cargo.MinOt2))
						, DataHelper.GetParameter("MaksOt2",DataHelper.DateTime2dbDateTimeFormat(cargo.MaksOt2))
						, DataHelper.GetParameter("MinOt3",DataHelper.DateTime2dbDateTimeFormat(cargo.MinOt3))
						, DataHelper.GetParameter("MaksOt3",DataHelper.DateTime2dbDateTimeFormat(cargo.MaksOt3))
						, DataHelper.GetParameter("MinOt4",DataHelper.DateTime2dbDateTimeFormat(cargo.MinOt4))
						, DataHelper.GetParameter("MaksOt4",DataHelper.DateTime2dbDateTimeFormat(cargo.MaksOt4))
						, DataHelper.GetParameter("MinOtGrense",DataHelper.DateTime2dbDateTimeFormat(cargo.MinOtGrense))
						, DataHelper.GetParameter("MinOtTilKat",DataHelper.IntMin2inull(cargo.MinOtTilKat))
						, DataHelper.GetParameter("ForArbtid",DataHelper.IntMin2inull(cargo.ForArbtid))
						, DataHelper.GetParameter("EtterArbtid",DataHelper.IntMin2inull(cargo.EtterArbtid))
						, DataHelper.GetParameter("NormOverTil",DataHelper.IntMin2inull(cargo.NormOverTil))
					};

			// Nineteen columns and nineteen placeholders; the column list and the value
			// placeholders are matched by position, so their order must stay the same.
			string sqlStatement =
				"insert into min_maks(min_maks_nr,min_maks_navn,min_bruk_arb_lengde,maks_bruk_arb_lengde,min_norm,maks_norm,min_ot1,maks_ot1," +
				"min_ot2,maks_ot2,min_ot3,maks_ot3,min_ot4,maks_ot4,min_ot_grense,min_ot_til_kat,for_arbtid,etter_arbtid,norm_over_til) values (" +
					DataHelper.GetParameterName("MinMaksNr") + "," +
					DataHelper.GetParameterName("MinMaksNavn") + "," +
					DataHelper.GetParameterName("MinBrukArbLengde") + "," +
					DataHelper.GetParameterName("MaksBrukArbLengde") + "," +
					DataHelper.GetParameterName("MinNorm") + "," +
					DataHelper.GetParameterName("MaksNorm") + "," +
					DataHelper.GetParameterName("MinOt1") + "," +
					DataHelper.GetParameterName("MaksOt1") + "," +
					DataHelper.GetParameterName("MinOt2") + "," +
					DataHelper.GetParameterName("MaksOt2") + "," +
					DataHelper.GetParameterName("MinOt3") + "," +
					DataHelper.GetParameterName("MaksOt3") + "," +
					DataHelper.GetParameterName("MinOt4") + "," +
					DataHelper.GetParameterName("MaksOt4") + "," +
					DataHelper.GetParameterName("MinOtGrense") + "," +
					DataHelper.GetParameterName("MinOtTilKat") + "," +
					DataHelper.GetParameterName("ForArbtid") + "," +
					DataHelper.GetParameterName("EtterArbtid") + "," +
					DataHelper.GetParameterName("NormOverTil") + ")";
			int ant;
			// A null transaction uses the overload without it; otherwise the insert joins the
			// caller's transaction and is committed or rolled back with it.
			if (transaction == null)
			{
				ant = dh.ExecuteNonQuery(CommandType.Text, sqlStatement, parameters);
			}
			else
			{
				ant = dh.ExecuteNonQuery(transaction, CommandType.Text, sqlStatement, parameters);
			}
			Log.TraceExit(ant);
			return ant;
		}
        
		/// <summary>
		/// Deletes the pause_regel row with the given number and returns how many rows the delete
		/// touched, so 0 means no such rule. It does not check for references;
		/// CheckIfBreakRestrictionIsInUse reports whether any beregningsskjema row still points at
		/// the number.
		/// </summary>
		public Int32 DeleteBreakRestriction(Int32 restrictionNr, ITransactionHelper transaction)
		{
			Log.TraceEntry(restrictionNr, transaction);

			IDataHelper dh = DataHelper.GetDataHelperObject();
			IDataReader resultReader = null;
			int recordsAffected;

            string sqlStatement = "Delete from pause_regel where pause_regel_nr=" +
					DataHelper.GetParameterName("restrictionNr");
        


			try
			{
				IDataParameter[] parameters = 
                    new IDataParameter[]{
                        DataHelper.GetParameter("restrictionNr",restrictionNr)
                    };

				if (transaction == null)
				{
					// The delete runs through ExecuteReader, and its count comes from the reader's
					// RecordsAffected, not from a result set.
					resultReader = dh.ExecuteReader(CommandType.Text,sqlStatement,parameters);
				}
				else
				{
					resultReader = dh.ExecuteReader(transaction,CommandType.Text,sqlStatement,parameters);
				}
				// RecordsAffected is read here, before the finally block closes the reader.
				recordsAffected = resultReader.RecordsAffected;
			}
			finally
			{
				// If ExecuteReader throws, resultReader is still null, nothing is closed and the
				// exception goes to the caller without reaching the trace exit.
				if (resultReader != null)
				{
					resultReader.Close();
				}
			}
			Log.TraceExit(recordsAffected);
			return recordsAffected;
		}

		/// <summary>
		/// Deletes the min_maks row with the given number and returns the affected-row count, 0
		/// when the number is absent. Pair it with CheckIfMinMaksIsInUse to avoid removing limits
		/// still referenced by beregningsskjema.
		/// </summary>
		public Int32 DeleteMinMaks(Int32 minMaksNr, ITransactionHelper transaction)
		{
			Log.TraceEntry(minMaksNr, transaction);

			IDataHelper dh = DataHelper.GetDataHelperObject();
			IDataReader resultReader = null;
			int recordsAffected;

			string sqlStatement = "Delete from min_maks where min_maks_nr=" +
					DataHelper.GetParameterName("minMaksNr");

			try
			{
				IDataParameter[] parameters =
						new IDataParameter[]{
							DataHelper.GetParameter("minMaksNr",minMaksNr)
						};

				if (transaction == null)
				{
					resultReader = dh.ExecuteReader(CommandType.Text,sqlStatement,parameters);
				}
				else
				{
					resultReader = dh.ExecuteReader(transaction,CommandType.Text,sqlStatement,parameters);
				}

				recordsAffected = resultReader.RecordsAffected;               
			}
			finally
			{
				if (resultReader != null)
				{
					resultReader.Close();
				}
			}
			Log.TraceExit(recordsAffected);
			return recordsAffected;
		}

		/// <summary>
		/// Returns true when at least one beregningsskjema row has this min_maks_nr. COUNT(*)
		/// always yields one value, so the scalar is never empty; for example 3 referencing rows
		/// give true and none gives false.
		/// </summary>
		public bool CheckIfMinMaksIsInUse(Int32 minMaksNr, ITransactionHelper transaction)
		{
			Log.TraceEntry(minMaksNr, transaction);

			IDataHelper dh = DataHelper.GetDataHelperObject();

			IDataParameter[] parameters =
					new IDataParameter[]{
						DataHelper.GetParameter("minMaksNr",minMaksNr)
					};

			string sqlStatement =
					"SELECT COUNT(*) FROM beregningsskjema WHERE min_maks_nr = " +
					DataHelper.GetParameterName("minMaksNr");

			Int32 ant;

			if (transaction == null)
			{
				ant = Convert.ToInt32(dh.ExecuteScalar(CommandType.Text, sqlStatement, parameters));
			}
			else
			{
				ant = Convert.ToInt32(dh.ExecuteScalar(transaction, CommandType.Text, sqlStatement, parameters));
			}
			bool complete = (ant != 0);
			Log.TraceExit(complete);
			return complete;
		}
        /// <summary>
        /// Returns true when any beregningsskjema row references the break rule; the reference
        /// lives in its pause_nr column and is compared with the pause_regel number.
        /// </summary>
        public bool CheckIfBreakRestrictionIsInUse(Int32 restrictionNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(restrictionNr, transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();

            IDataParameter[] parameters =
                    new IDataParameter[]{
                        DataHelper.GetParameter("restrictionNr",restrictionNr)
                    };

            string sqlStatement =
                    "SELECT COUNT(*) FROM beregningsskjema WHERE pause_nr = " +
                    DataHelper.GetParameterName("restrictionNr");

            Int32 ant;

            if (transaction == null)
            {
                ant = Convert.ToInt32(dh.ExecuteScalar(CommandType.Text, sqlStatement, parameters));
            }
            else
            {
                ant = Convert.ToInt32(dh.ExecuteScalar(transaction, CommandType.Text, sqlStatement, parameters));
            }
            bool complete = (ant != 0);
            Log.TraceExit(complete);
            return complete;
        }
        /// <summary>
        /// Returns max(pause_regel_nr)+1 as the next free break-rule number, for example 8 when the
        /// highest existing number is 7. The number is only read, not reserved.
        /// </summary>
        public int GetNextAvailableBreakRestrictionId(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();
            Int32 ant;
            IDataReader result = null;

            string sqlStatement = "select max(pause_regel_nr)+1 from pause_regel";

            try
            {               
                if (transaction == null)
                {
                    result = dh.ExecuteReader(CommandType.Text, sqlStatement);
                }
                else
                {
                    result = dh.ExecuteReader(transaction, CommandType.Text, sqlStatement);
                }

                // The result of Read is not checked, because an aggregate without GROUP BY always
                // returns exactly one row, even on an empty table.
                result.Read();

                // On an empty table max() is null in SQL, so the plus-one expression is null as
                // well and ends up as Int32.MinValue here.
                ant = DataHelper.Null2IntMin(result[0]);

                if (ant == Int32.MinValue)//null evales til minimumsverdi
                {
                    // An empty pause_regel table therefore starts numbering at 0, while
                    // GetNextAvailableHellidagsprofilNr starts at 1.
                    ant = 0;
                }
            }
            finally
            {
                if (result != null)
                {
                    result.Close();
                }
            }

            Log.TraceExit(ant);
            return (ant);
        }

        /// <summary>
        /// Returns max(min_maks_nr)+1, for example 12 when 11 is the highest number; an empty
        /// min_maks table gives 0 through the same null handling as the break-rule version.
        /// </summary>
        public int GetNextAvailableMinMaksId(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            IDataHelper dh = DataHelper.GetDataHelperObject();
            Int32 ant;
            IDataReader result = null;

            string sqlStatement = "select max(min_maks_nr)+1 from min_maks";               

            try
            {               
                if (transaction == null)
                {
                    result = dh.ExecuteReader(CommandType.Text, sqlStatement);
                }
                else
                {
                    result = dh.ExecuteReader(transaction, CommandType.Text, sqlStatement);
                }

                result.Read();

                ant = DataHelper.Null2IntMin(result[0]);

                if (ant == Int32.MinValue)//null evales til minimumsverdi
                {
                    ant = 0;
                }
            }
            finally
            {
                if (result != null)
                {
                    result.Close();
                }
            }

            Log.TraceExit(ant);
            return (ant);
        }

		/// <summary>
		/// Returns true when a break rule other than number nr already has this name. Excluding nr
		/// lets a record being edited keep its own name: renaming rule 3 to the name it already has
		/// counts 0 rows and gives false. For a new rule, passing its still-unused number compares
		/// against every row.
		/// </summary>
		public bool CheckIfBreakRestrictionNameExist(Int32 nr, string name, ITransactionHelper transaction)
		{
			Log.TraceEntry(nr, name, transaction);

			IDataHelper dh = DataHelper.GetDataHelperObject();

			IDataParameter[] parameters =
					new IDataParameter[]{
						DataHelper.GetParameter("name",name),
						DataHelper.GetParameter("nr",nr)
					};

            // The name is compared with plain equality, so whether case or trailing spaces count
            // depends on the column's collation in the database.
            string sqlStatement =
					"SELECT COUNT(*) FROM pause_regel WHERE pause_regel_navn =" +
					DataHelper.GetParameterName("name") + " and pause_regel_nr<>" + DataHelper.GetParameterName("nr");

			Int32 ant;

			if (transaction == null)
			{
				ant = Convert.ToInt32(dh.ExecuteScalar(CommandType.Text, sqlStatement, parameters));
			}
			else
			{
				ant = Convert.ToInt32(dh.ExecuteScalar(transaction, CommandType.Text, sqlStatement, parameters));
			}
			bool complete = (ant != 0);
			Log.TraceExit(complete);
			return complete;
		}

        /// <summary>
        /// Same rule as CheckIfBreakRestrictionNameExist for min_maks: true only when a row with a
        /// different min_maks_nr carries this name.
        /// </summary>
        public bool CheckIfMinMaksNameExist(Int32 minMaksNr, string minMaksNavn, ITransactionHelper transaction)
		{
            Log.TraceEntry(minMaksNr, minMaksNavn, transaction);

			IDataHelper dh = DataHelper.GetDataHelperObject();

			IDataParameter[] parameters =
					new IDataParameter[]{
						DataHelper.GetParameter("minMaksNavn",minMaksNavn),
						DataHelper.GetParameter("minMaksNr",minMaksNr)
					};

			string sqlStatement =
					"SELECT COUNT(*) FROM min_maks WHERE min_maks_navn =" + 
					DataHelper.GetParameterName("minMaksNavn") + " and min_maks_nr<>" + DataHelper.GetParameterName("minMaksNr");

			Int32 ant;

			if (transaction == null)
			{
				ant = Convert.ToInt32(dh.ExecuteScalar(CommandType.Text, sqlStatement, parameters));
			}
			else
			{
				ant = Convert.ToInt32(dh.ExecuteScalar(transaction, CommandType.Text, sqlStatement, parameters));
			}
			bool complete = (ant != 0);
			Log.TraceExit(complete);
			return complete;
		}

		/// <summary>
		/// Returns every kal_hell row of one holiday profile as KalHellidagsprofilCargo items in a
		/// RelationCargoList; a profile with no rows yields an empty list. The query has no ORDER
		/// BY, so row order is whatever the database returns.
		/// </summary>
		public RelationCargoList<KalHellidagsprofilCargo> ListKalHellidagsprofil(int hellidagsprofilId, ITransactionHelper transaction)
		{
			Log.TraceEntry(hellidagsprofilId, transaction);

			IDataHelper dh = DataHelper.GetDataHelperObject();
			
			IDataReader resultReader = null;

			IDataParameter[] parameters = 
				new IDataParameter[]{
					DataHelper.GetParameter("hellidagsprofilId",hellidagsprofilId)
				};

			string sqlStatement =
					"Select * from kal_hell where hell_profil_nr=" + DataHelper.GetParameterName("hellidagsprofilId");
						

			try
			{
				if (transaction == null)
				{
					resultReader = dh.ExecuteReader(CommandType.Text,sqlStatement,parameters);
				}
				else
				{
					resultReader = dh.ExecuteReader(transaction,CommandType.Text,sqlStatement,parameters);
				}

				// One KalHellidagsprofilReader wraps resultReader for the whole loop; each cargo
				// is built from its properties after Read has moved to the next row.
				KalHellidagsprofilReader result = new KalHellidagsprofilReader(resultReader);
				List<KalHellidagsprofilCargo> relationItemList =
					new List<KalHellidagsprofilCargo>();

				while (resultReader.Read())
				{
					KalHellidagsprofilCargo cargo =
						new KalHellidagsprofilCargo(result.KalHellTid,result.HellProfilNr,result.HellTyperType,result.SkjemaNr,result.SkjemaNrProd,result.SjekkBytte);
					relationItemList.Add(cargo);
				}
				RelationCargoList<KalHellidagsprofilCargo> returnValue =
					new RelationCargoList<KalHellidagsprofilCargo>(relationItemList);

				// The return happens inside try, so the finally block still closes the reader; the
				// list is already fully built by then.
				Log.TraceExit(returnValue);
				return returnValue;
			}
			finally
			{
				if (resultReader != null)
				{
					resultReader.Close();
				}
			}
		}

		/// <summary>
		/// Loads all kal_hell rows in one query and groups them by holiday profile number. Profiles
		/// without rows do not appear as keys, and within a list rows keep reader order: rows for
		/// profiles 1, 2, 1 give {1: [first, third], 2: [second]}.
		/// </summary>
		public Dictionary<int, List<KalHellidagsprofilCargo>> ListHolidayProfiles(ITransactionHelper transaction)
		{
			Log.TraceEntry(transaction);

			IDataHelper dh = DataHelper.GetDataHelperObject();
			IDataReader resultReader = null;

			string sqlStatement = "SELECT * FROM kal_hell";
						
			try
			{
				if (transaction == null)
				{
					resultReader = dh.ExecuteReader(CommandType.Text,sqlStatement);
				}
				else
				{
					resultReader = dh.ExecuteReader(transaction,CommandType.Text,sqlStatement);
				}

                KalHellidagsprofilReader result = new KalHellidagsprofilReader(resultReader);
                var rowsPerProfile = new Dictionary<int, List<KalHellidagsprofilCargo>>();
                while (resultReader.Read())
                {
                    var cargo =
                        new KalHellidagsprofilCargo(result.KalHellTid, result.HellProfilNr, result.HellTyperType, result.SkjemaNr, result.SkjemaNrProd, result.SjekkBytte);
                    // The first row seen for a profile creates its list, so every key present maps
                    // to at least one item.
                    if (!rowsPerProfile.ContainsKey(cargo.HellProfilNr))
                        rowsPerProfile.Add(cargo.HellProfilNr, new List<KalHellidagsprofilCargo>());

                    rowsPerProfile[cargo.HellProfilNr].Add(cargo);
                }
				
                Log.TraceExit(rowsPerProfile);
				return rowsPerProfile;
            }
			finally
			{
				if (resultReader != null)
				{
					resultReader.Close();
				}
			}
		}

		/// <summary>
		/// Loads all kal_hell_skift rows and groups them by HellProfilSkiftNr, in the same way
		/// ListHolidayProfiles groups kal_hell rows; numbers with no rows are absent from the
		/// dictionary.
		/// </summary>
		public Dictionary<int, List<KalHellidagsprofilSkiftCargo>> ListHolidayShiftProfiles(ITransactionHelper transaction)
		{
			Log.TraceEntry(transaction);

			IDataHelper dh = DataHelper.GetDataHelperObject();
			IDataReader resultReader = null;

			string sqlStatement = "SELECT * FROM kal_hell_skift";

			try
			{
				if (transaction == null)
				{
					resultReader = dh.ExecuteReader(CommandType.Text, sqlStatement);
				}
				else
				{
					resultReader = dh.ExecuteReader(transaction, CommandType.Text, sqlStatement);
				}

				KalHellidagsprofilSkiftReader result = new KalHellidagsprofilSkiftReader(resultReader);
				var rowsPerProfile = new Dictionary<int, List<KalHellidagsprofilSkiftCargo>>();
                while (resultReader.Read())
                {
                    var cargo =
                        new KalHellidagsprofilSkiftCargo(result.HellProfilSkiftNr, result.HellTyperType, result.FraSkjemaNr, result.TilSkjemaNr);
                    if (!rowsPerProfile.ContainsKey(cargo.HellProfilSkiftNr))
                        rowsPerProfile.Add(cargo.HellProfilSkiftNr, new List<KalHellidagsprofilSkiftCargo>());

                    rowsPerProfile[cargo.HellProfilSkiftNr].Add(cargo);
                }
				
                Log.TraceExit(rowsPerProfile);
				return rowsPerProfile;
            }
			finally
			{
				if (resultReader != null)
				{
					resultReader.Close();
				}
			}
		}

        /// <summary>
        /// Returns the kal_hell_skift rows for one hell_profil_skift_nr as a RelationCargoList,
        /// empty when no row matches; ListHolidayShiftProfiles loads the same data for all numbers
        /// at once.
        /// </summary>
        public RelationCargoList<KalHellidagsprofilSkiftCargo> ListKalHellidagsprofilSkift(int hellidagsprofilSkiftId, ITransactionHelper transaction)
		{
			Log.TraceEntry(hellidagsprofilSkiftId, transaction);

			IDataHelper dh = DataHelper.GetDataHelperObject();
			
			IDataReader resultReader = null;

			IDataParameter[] parameters = 
				new IDataParameter[]{
					DataHelper.GetParameter("hellidagsprofilSkiftId",hellidagsprofilSkiftId)
				};

			string sqlStatement =
					"Select * from kal_hell_skift where hell_profil_skift_nr=" + DataHelper.GetParameterName("hellidagsprofilSkiftId");
						

			try
			{
				if (transaction == null)
				{
					resultReader = dh.ExecuteReader(CommandType.Text,sqlStatement,parameters);
				}
				else
				{
					resultReader = dh.ExecuteReader(transaction,CommandType.Text,sqlStatement,parameters);
				}

				KalHellidagsprofilSkiftReader result = new KalHellidagsprofilSkiftReader(resultReader);
                // The cargo variable is declared outside the loop, but a new object is created on
                // each pass, so the list never holds the same instance twice.
                KalHellidagsprofilSkiftCargo cargo;
                List<KalHellidagsprofilSkiftCargo> relationItemList =
					new List<KalHellidagsprofilSkiftCargo>();

				while (resultReader.Read())
				{
					cargo = new KalHellidagsprofilSkiftCargo(result.HellProfilSkiftNr,result.HellTyperType,result.FraSkjemaNr,result.TilSkjemaNr);
					relationItemList.Add(cargo);
				}
				RelationCargoList<KalHellidagsprofilSkiftCargo> returnValue =
					new RelationCargoList<KalHellidagsprofilSkiftCargo>(relationItemList);

				Log.TraceExit(returnValue);
				return returnValue;
			}
			finally
			{
				if (resultReader != null)
				{
					resultReader.Close();
				}
			}
		}


		/// <summary>
		/// Returns true when a hell_profil row with a different number already uses this name, so a
		/// profile can be saved again under its own name without a clash.
		/// </summary>
		public bool CheckIfHellidagsprofilNameExist(int hellidagsProfilId, string hellidagsProfilNavn, ITransactionHelper transaction)
		{
			Log.TraceEntry(hellidagsProfilId, hellidagsProfilNavn, transaction);

			IDataHelper dh = DataHelper.GetDataHelperObject();

			IDataParameter[] parameters =
					new IDataParameter[]{
						DataHelper.GetParameter("hellidagsProfilNavn",hellidagsProfilNavn),
						DataHelper.GetParameter("hellidagsProfilId",hellidagsProfilId)
					};

			string sqlStatement =
					"SELECT COUNT(*) FROM hell_profil WHERE hell_profil_navn =" +
					DataHelper.GetParameterName("hellidagsProfilNavn") + " and hell_profil_nr<>" + DataHelper.GetParameterName("hellidagsProfilId");

			Int32 ant;

			if (transaction == null)
			{
				ant = Convert.ToInt32(dh.ExecuteScalar(CommandType.Text, sqlStatement, parameters));
			}
			else
			{
				ant = Convert.ToInt32(dh.ExecuteScalar(transaction, CommandType.Text, sqlStatement, parameters));
			}
			bool complete = (ant != 0);
			Log.TraceExit(complete);
			return complete;
		}

		/// <summary>
		/// Returns max(hell_profil_nr)+1 as the next holiday profile number, for example 5 when 4
		/// is the highest.
		/// </summary>
		public int GetNextAvailableHellidagsprofilNr(ITransactionHelper transaction)
		{
			Log.TraceEntry(transaction);

			IDataHelper dh = DataHelper.GetDataHelperObject();
			Int32 ant;
			IDataReader result = null;

			string sqlStatement = "select max(hell_profil_nr)+1 from hell_profil";
							

			try
			{               
				if (transaction == null)
				{
					result = dh.ExecuteReader(CommandType.Text, sqlStatement);
				}
				else
				{
					result = dh.ExecuteReader(transaction, CommandType.Text, sqlStatement);
				}

				result.Read();

				ant = DataHelper.Null2IntMin(result[0]);

				if (ant == Int32.MinValue)//null evales til minimumsverdi
				{
					// Unlike the break-rule and min/max counters, an empty hell_profil table
					// starts numbering at 1.
					ant = 1;
				}
			}
			finally
			{
				if (result != null)
				{
					result.Close();
				}
			}

			Log.TraceExit(ant);
			return (ant);
			
		}

		/// <summary>
		/// Inserts only the hell_profil header row with the number and name from the cargo;
		/// kal_hell rows are not written here. The number is taken as given, and the method returns
		/// nothing, so the caller does not learn the affected-row count.
		/// </summary>
		public void NyHellidagsprofil(HellidagsprofilCargo c, ITransactionHelper transaction)
		{
			Log.TraceEntry(c, transaction);

			IDataHelper dh = DataHelper.GetDataHelperObject();
			IDataReader resultReader = null;

			string sqlStatement =
						"Insert Into hell_profil (hell_profil_nr,hell_profil_navn) Values(" +
						DataHelper.GetParameterName("HellProfilNr") + "," +
						DataHelper.GetParameterName("HellProfilNavn") + ")";
			try
			{
				IDataParameter[] parameters =
						new IDataParameter[]{
							DataHelper.GetParameter("HellProfilNr",c.HellProfilNr),
							DataHelper.GetParameter("HellProfilNavn",c.HellProfilNavn)
						};

				if (transaction == null)
				{
					// The insert runs through ExecuteReader, and the reader exists only so it can
					// be closed in finally.
					resultReader = dh.ExecuteReader(CommandType.Text,sqlStatement,parameters);
				}
				else
				{
					resultReader = dh.ExecuteReader(transaction,CommandType.Text,sqlStatement,parameters);
				}
			}
			finally
			{
				if (resultReader != null)
				{
					resultReader.Close();
				}
			}

			Log.TraceExit();

		}

		/// <summary>
		/// Renames a holiday profile: only hell_profil_navn is updated and the number selects the
		/// row. If no row has that number, nothing changes and no error is raised here.
		/// </summary>
		public void EndreHellidagsprofil(HellidagsprofilCargo c, ITransactionHelper transaction)
		{
			Log.TraceEntry(c, transaction);

			IDataHelper dh = DataHelper.GetDataHelperObject();
			IDataReader resultReader = null;

			string sqlStatement =
						"Update hell_profil set hell_profil_navn=" + DataHelper.GetParameterName("HellProfilNavn") +
						" where hell_profil_nr=" + DataHelper.GetParameterName("HellProfilNr");


            try
			{
				IDataParameter[] parameters =
						new IDataParameter[]{
							DataHelper.GetParameter("HellProfilNavn",c.HellProfilNavn),
							DataHelper.GetParameter("HellProfilNr",c.HellProfilNr)
						};

				if (transaction == null)
				{
					resultReader = dh.ExecuteReader(CommandType.Text,sqlStatement,parameters);
				}
				else
				{
					resultReader = dh.ExecuteReader(transaction,CommandType.Text,sqlStatement,parameters);
				}
			}
			finally
			{
				if (resultReader != null)
				{
					resultReader.Close();
				}
			}

			Log.TraceExit();

		}

		/// <summary>
		/// Returns holiday types as an id-to-name list. includeNone sets the lower bound on
		/// hell_typer_type: "0" when true and "1" when false, so true also lets type 0 through, and
		/// false keeps only types 1 and above.
		/// </summary>
		public GeneriskIdOgVerdiListe<int, string> ListHellidagsType(ITransactionHelper transaction, bool includeNone)
		{
			Log.TraceEntry(transaction);

			IDataHelper dh = DataHelper.GetDataHelperObject();
			IDataReader resultReader = null;

            var retMap = new Dictionary<int, string>();

			// The columns are aliased Id and Navn, and IdOgNavnReader reads them through its Id
			// and Navn properties.
			string sqlStatement = "Select hell_typer_type Id,hell_typer_navn Navn from hell_typer where hell_typer_type>=" + DataHelper.GetParameterName("includeNone");

			try
			{
				IDataParameter[] parameters =
						new IDataParameter[]{
							DataHelper.GetParameter("includeNone",includeNone ? "0" : "1")
						};

				if (transaction == null)
				{
					resultReader = dh.ExecuteReader(CommandType.Text,sqlStatement,parameters);
				}
				else
				{
					resultReader = dh.ExecuteReader(transaction,CommandType.Text,sqlStatement,parameters);
				}
				IdOgNavnReader result = new IdOgNavnReader(resultReader);

				while (resultReader.Read())
				{
					// Dictionary.Add throws if two rows share the same Id, so the type numbers in
					// hell_typer must be distinct.
					retMap.Add(result.Id,result.Navn);
				}
			}
			finally
			{
				if (resultReader != null)
				{
					resultReader.Close();
				}
			}

			GeneriskIdOgVerdiListe<int, string> genericList = new GeneriskIdOgVerdiListe<int, string>(retMap);
			Log.TraceExit(genericList);
			return (genericList);
		}

		/// <summary>
		/// Returns every hell_profil row as a HellidagsprofilCargo, keyed by profile number;
		/// Dictionary.Add throws on a repeated number.
		/// </summary>
		public GeneriskIdOgCargoListe<int, HellidagsprofilCargo> ListHellidagsprofil(ITransactionHelper transaction)
		{
			Log.TraceEntry(transaction);
			IDataHelper dh = DataHelper.GetDataHelperObject();
			IDataReader resultReader = null;

			Dictionary<int, HellidagsprofilCargo> retMap = new Dictionary<int, HellidagsprofilCargo>();
	   
			string sqlStatement =
					"Select * from hell_profil";
			try
			{

				if (transaction == null)
				{
					resultReader = dh.ExecuteReader(CommandType.Text, sqlStatement);
				}
				else
				{
					resultReader = dh.ExecuteReader(transaction, CommandType.Text, sqlStatement);
				}

				HellidagsprofilReader result = new HellidagsprofilReader(resultReader);
			  
				while (resultReader.Read())
				{
					HellidagsprofilCargo cargo =
						new HellidagsprofilCargo(result.HellProfilNr,result.HellProfilNavn);
					retMap.Add(cargo.HellProfilNr, cargo);

				}
			}
			finally
			{
				if (resultReader != null)
				{
					resultReader.Close();
				}
			}
			// The wrapper is built after the finally block has closed the reader, from the
			// dictionary that was already filled.
			GeneriskIdOgCargoListe<int, HellidagsprofilCargo> genericList = new GeneriskIdOgCargoListe<int, HellidagsprofilCargo>(retMap, false);
			Log.TraceExit(genericList);
			return genericList;
		}

	}
}
