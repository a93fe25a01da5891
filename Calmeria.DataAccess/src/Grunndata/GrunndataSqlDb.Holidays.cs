namespace Calmeria.DataAccess.Grunndata
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using Calmeria.Cargo;
    using SupportLibrary.Data;
    using SupportLibrary.Logging;
    using Calmeria.Cargo.Felles;

    public partial class GrunndataSqlDb : AbstractDataAccess
    {
        #region SaveYear(Calmeria.Cargo.YearCargo cargo, ITransactionHelper transaction)
		/// <summary>
        /// This is the database access layer in your application.
		/// A method to save or update the designated object.
		/// </summary>
		/// <param name="cargo">Calmeria.Cargo.YearCargo</param>
		/// <param name="transaction">The transaction containing database connection and stuff.<see cref="SupportLibrary.Data.ITransactionHelper"/></param>
		public void SaveYear( YearCargo cargo, ITransactionHelper transaction)
        {
            // Renames one year; no row count is returned, so an unknown year number goes
            // unnoticed.
            Log.TraceEntry(cargo, transaction);

            IDataHelper dih = DataHelper.GetDataHelperObject();
            IDataReader dr = null;

            // Only the year's name changes; the year number is the key and is left as it is.
            string sql = "UPDATE aar SET aar_navn=" + DataHelper.GetParameterName("AarNavn") + " WHERE aar_nr=" + DataHelper.GetParameterName("AarNr");

            try
            {
                IDataParameter[] parms = new IDataParameter[] {
                    DataHelper.GetParameter("AarNavn", cargo.AarNavn),
                    DataHelper.GetParameter("AarNr", cargo.AarNr)
                };

                // With no transaction the data helper runs the statement on its own; otherwise it
                // runs on the caller's connection and transaction, so it commits or rolls back
                // with them.
                if (transaction == null)
                {
                    dr = dih.ExecuteReader(CommandType.Text, sql, parms);
                }
                else
                {
                    dr = dih.ExecuteReader(transaction, CommandType.Text, sql, parms);
                }
            }
            finally
            {
                // The update runs through a reader, which is closed here even when the call
                // throws.
                if (dr != null)
                {
                    dr.Close();
                }
            }

            Log.TraceExit();
        }
		#endregion

        #region SaveMonth(Calmeria.Cargo.MonthCargo cargo, ITransactionHelper transaction)
		/// <summary>
        /// This is the database access layer in your application.
		/// A method to save or update the designated object.
		/// </summary>
		/// <param name="cargo">Calmeria.Cargo.MonthCargo</param>
		/// <param name="transaction">The transaction containing database connection and stuff.<see cref="SupportLibrary.Data.ITransactionHelper"/></param>
		/// <returns></returns>
		public int SaveMonth( MonthCargo cargo, ITransactionHelper transaction)
        {
            // Renames one month and returns the number of rows changed, so 0 means the month
            // number was not found.
            Log.TraceEntry(cargo, transaction);

            IDataHelper dih = DataHelper.GetDataHelperObject();

            int result;

            // Sets both the full month name and the three-letter form for the month number.
            string sql = "UPDATE mnd SET mnd_navn=" + DataHelper.GetParameterName("MndNavn") + ", mnd_navn_3=" + DataHelper.GetParameterName("MndNavn3") + " WHERE mnd_nr=" + DataHelper.GetParameterName("MndNr");
            IDataParameter[] parms = new IDataParameter[] {
                DataHelper.GetParameter("MndNavn", cargo.MndNavn),
                DataHelper.GetParameter("MndNavn3", cargo.MndNavn3),
                DataHelper.GetParameter("MndNr", cargo.MndNr)
            };

            if (transaction == null)
            {
                result = dih.ExecuteNonQuery(CommandType.Text, sql, parms);
            }
            else
            {
                result = dih.ExecuteNonQuery(transaction, CommandType.Text, sql, parms);
            }

            Log.TraceExit(result);
            return result;
        }
		#endregion

        #region SaveFixedHoliday(Calmeria.Cargo.FixedHolidayCargo cargo, ITransactionHelper transaction)
		/// <summary>
        /// This is the database access layer in your application.
		/// A method to save or update the designated object.
		/// </summary>
		/// <param name="cargo">Calmeria.Cargo.FixedHolidayCargo</param>
		/// <param name="transaction">The transaction containing database connection and stuff.<see cref="SupportLibrary.Data.ITransactionHelper"/></param>
		public void SaveFixedHoliday( FixedHolidayCargo cargo, ITransactionHelper transaction)
        {
            // Updates a fixed holiday located by its current month and day, and can also move it
            // to the month and day in the New fields.
            Log.TraceEntry(cargo, transaction);

            IDataHelper dih = DataHelper.GetDataHelperObject();
            IDataReader dr = null;

            // The New parameters set the row's new month and day, while the old month and day in
            // the WHERE clause pick the row, so a fixed holiday can be moved to another date in
            // one statement.
            string sql = "UPDATE hell_faste SET hell_faste_mnd_nr=" + DataHelper.GetParameterName("HellFasteMndNrNew") + ",hell_faste_dag_nummer=" + DataHelper.GetParameterName("HellFasteDagNummerNew") + ",hell_faste_navn=" + DataHelper.GetParameterName("HellFasteNavn") + ",hell_typer_mandag=" + DataHelper.GetParameterName("HellTyperMandag") + ",hell_typer_tirsdag=" + DataHelper.GetParameterName("HellTyperTirsdag") + ",hell_typer_onsdag=" + DataHelper.GetParameterName("HellTyperOnsdag") + ",hell_typer_torsdag=" + DataHelper.GetParameterName("HellTyperTorsdag") + ",hell_typer_fredag=" + DataHelper.GetParameterName("HellTyperFredag") + ",hell_typer_lordag=" + DataHelper.GetParameterName("HellTyperLordag") + ",hell_typer_sondag=" + DataHelper.GetParameterName("HellTyperSondag") + " WHERE hell_faste_mnd_nr=" + DataHelper.GetParameterName("HellFasteMndNr") + " AND hell_faste_dag_nummer=" + DataHelper.GetParameterName("HellFasteDagNummer");

            try
            {
                // The parameter names must match those built into the SQL above; the old month and
                // day must stay in the array even though they are only used in the WHERE clause.
                IDataParameter[] parms = new IDataParameter[] {
                    DataHelper.GetParameter("HellFasteMndNrNew", cargo.HellFasteMndNrNew),
                    DataHelper.GetParameter("HellFasteDagNummerNew", cargo.HellFasteDagNummerNew),
                    DataHelper.GetParameter("HellFasteNavn", cargo.HellFasteNavn),
                    DataHelper.GetParameter("HellTyperMandag", cargo.HellTyperMandag),
                    DataHelper.GetParameter("HellTyperTirsdag", cargo.HellTyperTirsdag),
                    DataHelper.GetParameter("HellTyperOnsdag", cargo.HellTyperOnsdag),
                    DataHelper.GetParameter("HellTyperTorsdag", cargo.HellTyperTorsdag),
                    DataHelper.GetParameter("HellTyperFredag", cargo.HellTyperFredag),
                    DataHelper.GetParameter("HellTyperLordag", cargo.HellTyperLordag),
                    DataHelper.GetParameter("HellTyperSondag", cargo.HellTyperSondag),
                    DataHelper.GetParameter("HellFasteMndNr", cargo.HellFasteMndNr),
                    DataHelper.GetParameter("HellFasteDagNummer", cargo.HellFasteDagNummer)
                };

                if (transaction == null)
                {
                    dr = dih.ExecuteReader(CommandType.Text, sql, parms);
                }
                else
                {
                    dr = dih.ExecuteReader(transaction, CommandType.Text, sql, parms);
                }
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }

            Log.TraceExit();
        }
		#endregion

        #region LagreHellidagsType(Calmeria.Cargo.HellidagsTypeCargo cargo, ITransactionHelper transaction)
		/// <summary>
        /// This is the database access layer in your application.
		/// A method to save or update the designated object.
		/// </summary>
		/// <param name="cargo">Calmeria.Cargo.HellidagsTypeCargo</param>
		/// <param name="transaction">The transaction containing database connection and stuff.<see cref="SupportLibrary.Data.ITransactionHelper"/></param>
		public void LagreHellidagsType( HellidagsTypeCargo cargo, ITransactionHelper transaction)
        {
            // Renames one holiday type; if the number does not exist, no row changes and nothing
            // signals it.
            Log.TraceEntry(cargo, transaction);

            IDataHelper dih = DataHelper.GetDataHelperObject();
            IDataReader dr = null;

            // Renames the holiday type matched by number; the number itself is not changed.
            string sql = "update hell_typer set hell_typer_navn=" + DataHelper.GetParameterName("HellTyperNavn") + " where hell_typer_type=" + DataHelper.GetParameterName("HellTyperNr");

            try
            {
                IDataParameter[] parms = new IDataParameter[] {
                    DataHelper.GetParameter("HellTyperNavn", cargo.HellTyperNavn),
                    DataHelper.GetParameter("HellTyperNr", cargo.HellTyperNr)
                };

                if (transaction == null)
                {
                    dr = dih.ExecuteReader(CommandType.Text, sql, parms);
                }
                else
                {
                    dr = dih.ExecuteReader(transaction, CommandType.Text, sql, parms);
                }
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }

            Log.TraceExit();
        }
		#endregion

        #region AddMoveableHoliday(Calmeria.Cargo.MoveableHolidayCargo cargo, ITransactionHelper transaction)
		/// <summary>
        /// This is the database access layer in your application.
		/// A method to save or update the designated object.
		/// </summary>
		/// <param name="cargo">Calmeria.Cargo.MoveableHolidayCargo</param>
		/// <param name="transaction">The transaction containing database connection and stuff.<see cref="SupportLibrary.Data.ITransactionHelper"/></param>
		/// <returns></returns>
		public int AddMoveableHoliday( MoveableHolidayCargo cargo, ITransactionHelper transaction)
        {
            // Inserts one moveable holiday and returns the affected row count.
            Log.TraceEntry(cargo, transaction);

            IDataHelper dih = DataHelper.GetDataHelperObject();
            IDataReader dr = null;

            int result;

            string sql = "insert into hell_bevegelige(hell_bev_forskivning,hell_bev_navn,hell_typer_type,hell_bev_blokk_navn) values (" + DataHelper.GetParameterName("HellBevForskivning") + "," + DataHelper.GetParameterName("HellBevNavn") + "," + DataHelper.GetParameterName("HellTyperType") + "," + DataHelper.GetParameterName("HellBevBlokkNavn") + ")";
            try
            {
                // Empty names are stored as NULL, and null numbers pass through Null2IntMin before
                // binding.
                IDataParameter[] parms = new IDataParameter[] {
                    DataHelper.GetParameter("HellBevForskivning", DataHelper.Null2IntMin(cargo.HellBevForskivning)),
                    DataHelper.GetParameter("HellBevNavn", DataHelper.EmptyString2Null(cargo.HellBevNavn)),
                    DataHelper.GetParameter("HellTyperType", DataHelper.Null2IntMin(cargo.HellTyperType)),
                    DataHelper.GetParameter("HellBevBlokkNavn", DataHelper.EmptyString2Null(cargo.HellBevBlokkNavn))
                };

                if (transaction == null)
                {
                    result = dih.ExecuteNonQuery(CommandType.Text, sql, parms);
                }
                else
                {
                    result = dih.ExecuteNonQuery(transaction, CommandType.Text, sql, parms);
                }
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }

            Log.TraceExit(result);
            return result;
        }
		#endregion

        #region AddFixedHoliday(Calmeria.Cargo.FixedHolidayCargo cargo, ITransactionHelper transaction)
		/// <summary>
        /// This is the database access layer in your application.
		/// A method to save or update the designated object.
		/// </summary>
		/// <param name="cargo">Calmeria.Cargo.FixedHolidayCargo</param>
		/// <param name="transaction">The transaction containing database connection and stuff.<see cref="SupportLibrary.Data.ITransactionHelper"/></param>
		/// <returns></returns>
		public int AddFixedHoliday( FixedHolidayCargo cargo, ITransactionHelper transaction)
        {
            // Adds one fixed holiday with a holiday type for each weekday and returns the affected
            // row count, 1 for a normal insert.
            Log.TraceEntry(cargo, transaction);

            IDataHelper dih = DataHelper.GetDataHelperObject();
            IDataReader dr = null;

            int result;

            // Inserts use the New month and day, so callers adding a fixed holiday fill those
            // fields and not the plain month and day fields.
            string sql = "insert into hell_faste(hell_faste_mnd_nr,hell_faste_dag_nummer,hell_faste_navn,hell_typer_mandag,hell_typer_tirsdag,hell_typer_onsdag,hell_typer_torsdag,hell_typer_fredag,hell_typer_lordag,hell_typer_sondag) values (" + DataHelper.GetParameterName("HellFasteMndNrNew") + "," + DataHelper.GetParameterName("HellFasteDagNummerNew") + "," + DataHelper.GetParameterName("HellFasteNavn") + "," + DataHelper.GetParameterName("HellTyperMandag") + "," + DataHelper.GetParameterName("HellTyperTirsdag") + "," + DataHelper.GetParameterName("HellTyperOnsdag") + "," + DataHelper.GetParameterName("HellTyperTorsdag") + "," + DataHelper.GetParameterName("HellTyperFredag") + "," + DataHelper.GetParameterName("HellTyperLordag") + "," + DataHelper.GetParameterName("HellTyperSondag") + ")";
            try
            {
                // Null numeric fields go through Null2IntMin and an empty name through
                // EmptyString2Null before binding, unlike the update, which binds the cargo values
                // directly.
                IDataParameter[] parms = new IDataParameter[] {
                    DataHelper.GetParameter("HellFasteMndNrNew", DataHelper.Null2IntMin(cargo.HellFasteMndNrNew)),
                    DataHelper.GetParameter("HellFasteDagNummerNew", DataHelper.Null2IntMin(cargo.HellFasteDagNummerNew)),
                    DataHelper.GetParameter("HellFasteNavn", DataHelper.EmptyString2Null(cargo.HellFasteNavn)),
                    DataHelper.GetParameter("HellTyperMandag", DataHelper.Null2IntMin(cargo.HellTyperMandag)),
                    DataHelper.GetParameter("HellTyperTirsdag", DataHelper.Null2IntMin(cargo.HellTyperTirsdag)),
                    DataHelper.GetParameter("HellTyperOnsdag", DataHelper.Null2IntMin(cargo.HellTyperOnsdag)),
                    DataHelper.GetParameter("HellTyperTorsdag", DataHelper.Null2IntMin(cargo.HellTyperTorsdag)),
                    DataHelper.GetParameter("HellTyperFredag", DataHelper.Null2IntMin(cargo.HellTyperFredag)),
                    DataHelper.GetParameter("HellTyperLordag", DataHelper.Null2IntMin(cargo.HellTyperLordag)),
                    DataHelper.GetParameter("HellTyperSondag", DataHelper.Null2IntMin(cargo.HellTyperSondag))
                };

                if (transaction == null)
                {
                    result = dih.ExecuteNonQuery(CommandType.Text, sql, parms);
                }
                else
                {
                    result = dih.ExecuteNonQuery(transaction, CommandType.Text, sql, parms);
                }
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }

            Log.TraceExit(result);
            return result;
        }
		#endregion

        #region NyHellidagsType(Calmeria.Cargo.HellidagsTypeCargo cargo, ITransactionHelper transaction)
		/// <summary>
        /// This is the database access layer in your application.
		/// A method to save or update the designated object.
		/// </summary>
		/// <param name="cargo">Calmeria.Cargo.HellidagsTypeCargo</param>
		/// <param name="transaction">The transaction containing database connection and stuff.<see cref="SupportLibrary.Data.ITransactionHelper"/></param>
		public void NyHellidagsType( HellidagsTypeCargo cargo, ITransactionHelper transaction)
        {
            // Adds a holiday type with a number given by the caller.
            Log.TraceEntry(cargo, transaction);

            IDataHelper dih = DataHelper.GetDataHelperObject();
            IDataReader dr = null;

            string sql = "insert into hell_typer(hell_typer_type,hell_typer_navn) values (" + DataHelper.GetParameterName("HellTyperNr") + "," + DataHelper.GetParameterName("HellTyperNavn") + ")";

            try
            {
                // The type number comes from the caller, so this insert needs a number the table
                // does not hold yet.
                IDataParameter[] parms = new IDataParameter[] {
                    DataHelper.GetParameter("HellTyperNr", DataHelper.Null2IntMin(cargo.HellTyperNr)),
                    DataHelper.GetParameter("HellTyperNavn", DataHelper.EmptyString2Null(cargo.HellTyperNavn))
                };

                if (transaction == null)
                {
                    dih.ExecuteNonQuery(CommandType.Text, sql, parms);
                }
                else
                {
                    dih.ExecuteNonQuery(transaction, CommandType.Text, sql, parms);
                }
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }

            Log.TraceExit();
        }
		#endregion

        #region DeleteMoveableHoliday(int numberOfDays, ITransactionHelper transaction)
		/// <summary>
        /// This is the database access layer in your application.
		/// This method will delete the associated object from the
		/// database with the given ID/Key.
		/// </summary>
		/// <param name="numberOfDays">The primary key that references the object to delete</param>
		/// <param name="transaction">The transaction that holds database connection and other relevant data <see cref="SupportLibrary.Data.ITransactionHelper"/></param>
		/// <returns></returns>
		public int DeleteMoveableHoliday( int numberOfDays, ITransactionHelper transaction)
        {
            // Deletes every moveable holiday whose offset in days equals numberOfDays, so the
            // offset acts as the key for this table.
            Log.TraceEntry(numberOfDays, transaction);

            IDataHelper dih = DataHelper.GetDataHelperObject();
            IDataReader dr = null;

            string sql = "DELETE FROM hell_bevegelige WHERE hell_bev_forskivning=" + DataHelper.GetParameterName("numberOfDays");

            try
            {
                IDataParameter[] parms = new IDataParameter[] {
                    DataHelper.GetParameter("numberOfDays", numberOfDays)
                };

                if (transaction == null)
                {
                    dr = dih.ExecuteReader(CommandType.Text, sql, parms);
                }
                else
                {
                    dr = dih.ExecuteReader(transaction, CommandType.Text, sql, parms);
                }
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }

            // RecordsAffected is read after Close; the reader stays non-null after closing, so
            // this reports the delete count from the closed reader, and 0 only when no reader was
            // returned.
            Log.TraceExit(dr == null ? null : (int?)dr.RecordsAffected);
            // Returns the number of moveable holiday rows removed; more than one row is removed if
            // several share the same offset.
            return dr == null ? 0 : dr.RecordsAffected;
        }
		#endregion

        #region DeleteFixedHoliday(int monthNo, int dayNo, ITransactionHelper transaction)
		/// <summary>
        /// This is the database access layer in your application.
		/// This method will delete the associated object from the
		/// database with the given ID/Key.
		/// </summary>
		/// <param name="monthNo">The primary key that references the object to delete</param>
		/// <param name="dayNo">The primary key that references the object to delete</param>
		/// <param name="transaction">The transaction that holds database connection and other relevant data <see cref="SupportLibrary.Data.ITransactionHelper"/></param>
        /// <returns></returns>
		public int DeleteFixedHoliday(int monthNo, int dayNo, ITransactionHelper transaction)
        {
            // The trace lists the day before the month, the reverse of the parameter order, which
            // matters when reading logs.
            Log.TraceEntry(dayNo, monthNo, transaction);
                    
            IDataHelper dih = DataHelper.GetDataHelperObject();
            IDataReader dr = null;

            string sql = "DELETE FROM hell_faste WHERE hell_faste_mnd_nr=" + DataHelper.GetParameterName("monthNo") + " AND hell_faste_dag_nummer=" + DataHelper.GetParameterName("dayNo");

            try
            {
                IDataParameter[] parms = new IDataParameter[]
                {
                    DataHelper.GetParameter("monthNo", monthNo),
                    DataHelper.GetParameter("dayNo", dayNo)
                };
                
                if (transaction == null)
                {
                    dr = dih.ExecuteReader(CommandType.Text, sql, parms);
                }
                else
                {
                    dr = dih.ExecuteReader(transaction, CommandType.Text, sql, parms);
                }
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }

            // The count is taken from the closed reader, so it is the number of fixed holidays
            // deleted for this month and day.
            Log.TraceExit(dr == null ? null : (int?)dr.RecordsAffected);
            return dr == null ? 0 : dr.RecordsAffected;
        }
		#endregion

        #region SlettHellidagsType(int hellTyperNr, ITransactionHelper transaction)
		/// <summary>
        /// This is the database access layer in your application.
		/// This method will delete the associated object from the
		/// database with the given ID/Key.
		/// </summary>
		/// <param name="hellTyperNr">The primary key that references the object to delete</param>
		/// <param name="transaction">The transaction that holds database connection and other relevant data <see cref="SupportLibrary.Data.ITransactionHelper"/></param>
		/// <returns></returns>
		public int SlettHellidagsType(int hellTyperNr, ITransactionHelper transaction)
        {
            // Removes the holiday type row only; callers check with the CheckIfHellidagsTypeIn...
            // methods whether the type is still used before calling this.
            Log.TraceEntry(hellTyperNr, transaction);

            IDataHelper dih = DataHelper.GetDataHelperObject();
            IDataReader dr = null;

            string sql = "Delete from hell_typer where hell_typer_type=" + DataHelper.GetParameterName("hellTyperNr");

            try
            {
                IDataParameter[] parms = new IDataParameter[] {
                    DataHelper.GetParameter("hellTyperNr", hellTyperNr)
                };

                if (transaction == null)
                {
                    dr = dih.ExecuteReader(CommandType.Text, sql, parms);
                }
                else
                {
                    dr = dih.ExecuteReader(transaction, CommandType.Text, sql, parms);
                }
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }

            // Reports how many holiday types were deleted; 0 means no type had this number or no
            // reader came back.
            Log.TraceExit(dr == null ? null : (int?)dr.RecordsAffected);
            return dr == null ? 0 : dr.RecordsAffected;
        }
		#endregion

        #region ListMoveableHolidaysCargo(ITransactionHelper transaction)
		/// <summary>
        /// This is the database access layer in your application.
		/// A method to retrieve all objects within the datasource.
		/// </summary>
        /// <param name="transaction">The transaction that holds database connection and other relevant data <see cref="SupportLibrary.Data.ITransactionHelper"/></param>
        /// <returns></returns>
		public RelationCargoList<MoveableHolidayCargo> ListMoveableHolidaysCargo(ITransactionHelper transaction)
        {
            // Returns every moveable holiday in the order the database hands them back; an empty
            // table gives an empty list.
            Log.TraceEntry(transaction);

            IDataHelper dih = DataHelper.GetDataHelperObject();
            IDataReader dr = null;
            
            List<MoveableHolidayCargo> list = new List<MoveableHolidayCargo>();

            String sql = "SELECT * from hell_bevegelige";

            try
            {
                if (transaction == null)
                {
                    dr = dih.ExecuteReader(CommandType.Text, sql);
                }
                else
                {
                    dr = dih.ExecuteReader(transaction, CommandType.Text, sql);
                }

                // The reader wraps dr and reads the column values of the current row, so it is
                // created once and read again after each call to Read.
                MoveableHolidayReader reader = new MoveableHolidayReader(dr);
                while (dr.Read())
                {
                    MoveableHolidayCargo ph = new MoveableHolidayCargo(reader.HellBevForskivning, reader.HellBevNavn, reader.HellTyperType, reader.HellBevBlokkNavn);
                    list.Add(ph);
                }
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }
            
            RelationCargoList<MoveableHolidayCargo> returnlist = new RelationCargoList<MoveableHolidayCargo>(list);
            Log.TraceExit(returnlist);
            return returnlist;
        }
		#endregion

        #region ListFixedHolidaysCargo(ITransactionHelper transaction)
		/// <summary>
        /// This is the database access layer in your application.
		/// A method to retrieve all objects within the datasource.
		/// </summary>
        /// <param name="transaction">The transaction that holds database connection and other relevant data <see cref="SupportLibrary.Data.ITransactionHelper"/></param>
        /// <returns></returns>
		public RelationCargoList<FixedHolidayCargo> ListFixedHolidaysCargo(ITransactionHelper transaction)
        {
            // Returns every fixed holiday with its seven weekday types; an empty table gives an
            // empty list.
            Log.TraceEntry(transaction);

            IDataHelper dih = DataHelper.GetDataHelperObject();
            IDataReader dr = null;
            
            List<FixedHolidayCargo> list = new List<FixedHolidayCargo>();

            String sql = "Select * from hell_faste";

            try
            {
                if (transaction == null)
                {
                    dr = dih.ExecuteReader(CommandType.Text, sql);
                }
                else
                {
                    dr = dih.ExecuteReader(transaction, CommandType.Text, sql);
                }

                // The wrapper reads the current row of dr, so each cargo built in the loop is
                // taken from the row just advanced to.
                FixedHolidayReader reader = new FixedHolidayReader(dr);
                while (dr.Read())
                {
                    FixedHolidayCargo fh = new FixedHolidayCargo(reader.HellFasteMndNr, reader.HellFasteDagNummer, reader.HellFasteNavn, reader.HellTyperMandag, reader.HellTyperTirsdag, reader.HellTyperOnsdag, reader.HellTyperTorsdag, reader.HellTyperFredag, reader.HellTyperLordag, reader.HellTyperSondag);
                    list.Add(fh);
                }
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }
            
            RelationCargoList<FixedHolidayCargo> returnlist = new RelationCargoList<FixedHolidayCargo>(list);
            Log.TraceExit(returnlist);
            return returnlist;
        }
		#endregion

        #region ListHellidagsTypeCargo(ITransactionHelper transaction)
		/// <summary>
        /// This is the database access layer in your application.
		/// A method to retrieve all objects within the datasource.
		/// </summary>
        /// <param name="transaction">The transaction that holds database connection and other relevant data <see cref="SupportLibrary.Data.ITransactionHelper"/></param>
        /// <returns></returns>
		public GeneriskIdOgCargoListe<int, HellidagsTypeCargo> ListHellidagsTypeCargo(ITransactionHelper transaction)
        {
            // Loads all holiday types into a collection keyed by type number; an empty table gives
            // an empty collection.
            Log.TraceEntry(transaction);

            IDataHelper dih = DataHelper.GetDataHelperObject();
            IDataReader dr = null;
            
            // Keyed by type number; Dictionary.Add throws ArgumentException if two rows share a
            // type number, so the list requires unique hell_typer_type values.
            Dictionary<int,HellidagsTypeCargo> list = new Dictionary<int, HellidagsTypeCargo>();

            String sql = "Select * from hell_typer";

            try
            {
                if (transaction == null)
                {
                    dr = dih.ExecuteReader(CommandType.Text, sql);
                }
                else
                {
                    dr = dih.ExecuteReader(transaction, CommandType.Text, sql);
                }

                HellidagsTypeReader reader = new HellidagsTypeReader(dr);
                while (dr.Read())
                {
                    HellidagsTypeCargo hellidagsType = new HellidagsTypeCargo(reader.HellTyperType, reader.HellTyperNavn);
                    // The key is taken from the cargo's HellTyperNr, which the constructor is
                    // given from the HellTyperType column.
                    list.Add(hellidagsType.HellTyperNr, hellidagsType);
                }
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }
            
            GeneriskIdOgCargoListe<int, HellidagsTypeCargo> returnlist = new GeneriskIdOgCargoListe<int, HellidagsTypeCargo>(list, false);
            Log.TraceExit(returnlist);
            return returnlist;
        }
		#endregion

        #region CheckIfHellidagsTypeInHellFaste(int hellidagsTypeNr, ITransactionHelper transaction)
        /// <summary>
        /// This is the database access layer in your application.
        /// This method will check if associated holiday type is present 
        /// in Hell_faste with the given ID/Key.
        /// </summary>
        /// <param name="hellidagsTypeNr">The primary key that references the object to check</param>
        /// <param name="transaction">The transaction that holds database connection and other relevant data <see cref="SupportLibrary.Data.ITransactionHelper"/></param>
        /// <returns></returns>
        public bool CheckIfHellidagsTypeInHellFaste(int hellidagsTypeNr, ITransactionHelper transaction)
        {
            // Reports whether any fixed holiday refers to this holiday type on any weekday.
            Log.TraceEntry(hellidagsTypeNr, transaction);
            IDataHelper dih = DataHelper.GetDataHelperObject();
            int result;

            // The same type number is bound seven times under separate names, one for each weekday
            // column in the query below, so each placeholder in the SQL has its own parameter.
            IDataParameter[] parms = new IDataParameter[] {
                    DataHelper.GetParameter("hellidagsTypeNr", hellidagsTypeNr),
                        DataHelper.GetParameter("hellidagsTypeNr1", hellidagsTypeNr),
                        DataHelper.GetParameter("hellidagsTypeNr2", hellidagsTypeNr),
                        DataHelper.GetParameter("hellidagsTypeNr3", hellidagsTypeNr),
                        DataHelper.GetParameter("hellidagsTypeNr4", hellidagsTypeNr),
                        DataHelper.GetParameter("hellidagsTypeNr5", hellidagsTypeNr),
                        DataHelper.GetParameter("hellidagsTypeNr6", hellidagsTypeNr)
                };

            // A fixed holiday counts as using the type if any one of its seven weekday columns
            // holds it, so the columns are joined with OR.
            string sql ="SELECT COUNT(*) FROM hell_faste WHERE hell_typer_mandag = " + DataHelper.GetParameterName("hellidagsTypeNr") +
                        " or hell_typer_tirsdag=" + DataHelper.GetParameterName("hellidagsTypeNr1") +
                        " or hell_typer_onsdag=" + DataHelper.GetParameterName("hellidagsTypeNr2") +
                        " or hell_typer_torsdag=" + DataHelper.GetParameterName("hellidagsTypeNr3") +
                        " or hell_typer_fredag=" + DataHelper.GetParameterName("hellidagsTypeNr4") +
                        " or hell_typer_lordag=" + DataHelper.GetParameterName("hellidagsTypeNr5") +
                        " or hell_typer_sondag=" + DataHelper.GetParameterName("hellidagsTypeNr6") ;

            if (transaction == null)
            {               
                result = Convert.ToInt32(dih.ExecuteScalar(CommandType.Text, sql, parms));                              
            }
            else
            {
                result = Convert.ToInt32(dih.ExecuteScalar(transaction, CommandType.Text, sql, parms));
            }
            // Any nonzero count means the type is in use; only a count of exactly 0 gives false.
            bool returnResult = result == 0 ? false : true;
            Log.TraceExit(returnResult);
            return returnResult;
        }
        #endregion

         #region CheckIfHellidagsTypeInKalHell(int hellidagsTypeNr, ITransactionHelper transaction)
        /// <summary>
        /// This is the database access layer in your application.
        /// This method will check if associated holiday type is present 
        /// in Kal_hell with the given ID/Key.
        /// </summary>
        /// <param name="hellidagsTypeNr">The primary key that references the object to check</param>
        /// <param name="transaction">The transaction that holds database connection and other relevant data <see cref="SupportLibrary.Data.ITransactionHelper"/></param>
        /// <returns></returns>
        public bool CheckIfHellidagsTypeInKalHell(int hellidagsTypeNr, ITransactionHelper transaction)
        {
            // Reports whether any kal_hell row refers to this holiday type.
            Log.TraceEntry(hellidagsTypeNr, transaction);
            IDataHelper dih = DataHelper.GetDataHelperObject();
            int result;

            IDataParameter[] parms = new IDataParameter[] {
                    DataHelper.GetParameter("hellidagsTypeNr", hellidagsTypeNr)
                };

            // kal_hell stores the type in hell_typer_type; the trailing space in the SQL has no
            // effect.
            string sql = "SELECT COUNT(*) FROM kal_hell WHERE hell_typer_type = " + DataHelper.GetParameterName("hellidagsTypeNr") + " ";

            if (transaction == null)
            {
                result = Convert.ToInt32(dih.ExecuteScalar(CommandType.Text, sql, parms));
            }
            else
            {
                result = Convert.ToInt32(dih.ExecuteScalar(transaction, CommandType.Text, sql, parms));
            }
            bool returnResult = result == 0 ? false : true;
            Log.TraceExit(returnResult);
            return returnResult;
        }
        #endregion

        #region CheckIfHellidagsTypeInKalHellSkift(int hellidagsTypeNr, ITransactionHelper transaction)
        /// <summary>
        /// This is the database access layer in your application.
        /// This method will check if associated holiday type is present 
        /// in Kal_hell_skift with the given ID/Key.
        /// </summary>
        /// <param name="hellidagsTypeNr">The primary key that references the object to check</param>
        /// <param name="transaction">The transaction that holds database connection and other relevant data <see cref="SupportLibrary.Data.ITransactionHelper"/></param>
        /// <returns></returns>
        public bool CheckIfHellidagsTypeInKalHellSkift(int hellidagsTypeNr, ITransactionHelper transaction)
        {
            // Reports whether any kal_hell_skift row refers to this holiday type.
            Log.TraceEntry(hellidagsTypeNr, transaction);
            IDataHelper dih = DataHelper.GetDataHelperObject();
            int result;

            IDataParameter[] parms = new IDataParameter[] {
                    DataHelper.GetParameter("hellidagsTypeNr", hellidagsTypeNr)
                };

            string sql = "SELECT COUNT(*) FROM kal_hell_skift WHERE hell_typer_type = " + DataHelper.GetParameterName("hellidagsTypeNr") + " ";

            if (transaction == null)
            {
                result = Convert.ToInt32(dih.ExecuteScalar(CommandType.Text, sql, parms));
            }
            else
            {
                result = Convert.ToInt32(dih.ExecuteScalar(transaction, CommandType.Text, sql, parms));
            }
            bool returnResult = result == 0 ? false : true;
            Log.TraceExit(returnResult);
            return returnResult;
        }
        #endregion

        #region CheckIfHellidagsTypeInOtDagtype(int hellidagsTypeNr, ITransactionHelper transaction)
        /// <summary>
        /// This is the database access layer in your application.
        /// This method will check if associated holiday type is present 
        /// in Ot_dagtype with the given ID/Key.
        /// </summary>
        /// <param name="hellidagsTypeNr">The primary key that references the object to check</param>
        /// <param name="transaction">The transaction that holds database connection and other relevant data <see cref="SupportLibrary.Data.ITransactionHelper"/></param>
        /// <returns></returns>
        public bool CheckIfHellidagsTypeInOtDagtype(int hellidagsTypeNr, ITransactionHelper transaction)
        {
            // Reports whether any ot_dagtype row refers to this holiday type.
            Log.TraceEntry(hellidagsTypeNr, transaction);
            IDataHelper dih = DataHelper.GetDataHelperObject();
            int result;

            IDataParameter[] parms = new IDataParameter[] {
                    DataHelper.GetParameter("hellidagsTypeNr", hellidagsTypeNr)
                };

            // The column in ot_dagtype is named hell_type, not hell_typer_type as in the other
            // tables.
            string sql = "SELECT COUNT(*) FROM ot_dagtype WHERE hell_type = " + DataHelper.GetParameterName("hellidagsTypeNr") + " ";

            if (transaction == null)
            {
                result = Convert.ToInt32(dih.ExecuteScalar(CommandType.Text, sql, parms));
            }
            else
            {
                result = Convert.ToInt32(dih.ExecuteScalar(transaction, CommandType.Text, sql, parms));
            }
            bool returnResult = result == 0 ? false : true;
            Log.TraceExit(returnResult);
            return returnResult;
        }
        #endregion

        #region CheckIfHellidagsTypeInHellBevegelige(int hellidagsTypeNr, ITransactionHelper transaction)
        /// <summary>
        /// This is the database access layer in your application.
        /// This method will check if associated holiday type is present 
        /// in Hell_bevegelige with the given ID/Key.
        /// </summary>
        /// <param name="hellidagsTypeNr">The primary key that references the object to check</param>
        /// <param name="transaction">The transaction that holds database connection and other relevant data <see cref="SupportLibrary.Data.ITransactionHelper"/></param>
        /// <returns></returns>
        public bool CheckIfHellidagsTypeInHellBevegelige(int hellidagsTypeNr, ITransactionHelper transaction)
        {
            // Reports whether any moveable holiday refers to this holiday type.
            Log.TraceEntry(hellidagsTypeNr, transaction);
            IDataHelper dih = DataHelper.GetDataHelperObject();
            int result;

            IDataParameter[] parms = new IDataParameter[] {
                    DataHelper.GetParameter("hellidagsTypeNr", hellidagsTypeNr)
                };

            string sql = "SELECT COUNT(*) FROM hell_bevegelige WHERE hell_typer_type = " + DataHelper.GetParameterName("hellidagsTypeNr") + " ";

            if (transaction == null)
            {
                result = Convert.ToInt32(dih.ExecuteScalar(CommandType.Text, sql, parms));
            }
            else
            {
                result = Convert.ToInt32(dih.ExecuteScalar(transaction, CommandType.Text, sql, parms));
            }
            bool returnResult = result == 0 ? false : true;
            Log.TraceExit(returnResult);
            return returnResult;
        }
        #endregion
    }
}
