/*
 * Reads and writes rows of the inndata table, using parameterised SQL that it runs through an
 * IDataHelper from DataHelper.GetDataHelperObject. Each method builds its parameter names with
 * DataHelper.GetParameterName, so the SQL text and the parameter array must use the same names. A
 * null transaction runs the statement on its own; otherwise the statement runs inside the given
 * transaction. DbException is rethrown as CouldNotSaveDataException. The update, insert and read
 * paths also throw that exception when nothing was affected or found.
 */
namespace Calmeria.DataAccess
{
    using SupportLibrary.Data;
    using SupportLibrary.Exceptions;
    using SupportLibrary.Logging;
    using Calmeria.Cargo.Registrering;
    using System;
    using System.Data;
    using System.Data.Common;
    using Calmeria.DataAccess.Registrering;

    public class InndataSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// This static counter is shared by every instance; UpdateInData, SaveIndataCargo and
        /// GetIndataCargo increment it, and DeleteIndataLessThanGivenDate does not.
        /// </summary>
        static int count = 0;
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(InndataSqlDB));

        public InndataSqlDB()
        {
            Log.TraceEntry();
            Log.TraceExit();
        }

        /// <summary>
        /// Overwrites status, date, line, read flag and stamp time of the row whose
        /// inndata_sekvensnummer equals cargo.SequenceNumber.
        /// </summary>
        public void UpdateInData(InDataCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo);
            string sql = @"UPDATE inndata SET inndata_status = " + DataHelper.GetParameterName("Status") + @",inndata_dato = " +
                               DataHelper.GetParameterName("Date") + @",inndata_linje = " + DataHelper.GetParameterName("RegistrationString") + " , inndata_lest_inn_ok = " + DataHelper.GetParameterName("ReadOk") + ", inndata_stemp_datotid = " + DataHelper.GetParameterName("DateAndTime") + " WHERE inndata_sekvensnummer = " + DataHelper.GetParameterName("SequenceNumber");
            int result;
            try
            {
                IDataHelper helper = DataHelper.GetDataHelperObject();
                // Values go through IntMin2inull, LongMin2null and DateTime2dbDateTimeFormat
                // before binding. RegistrationString is bound as it stands.
                IDataParameter[] parameters =
                    {
                        DataHelper.GetParameter("Status", DataHelper.IntMin2inull(cargo.Status))
                        , DataHelper.GetParameter("Date", DataHelper.DateTime2dbDateTimeFormat(cargo.Date))
                        , DataHelper.GetParameter("RegistrationString", cargo.RegistrationString)
                        , DataHelper.GetParameter("ReadOk", DataHelper.IntMin2inull(cargo.ReadOk))
                        , DataHelper.GetParameter("DateAndTime", DataHelper.DateTime2dbDateTimeFormat(cargo.DateAndTime))
                        , DataHelper.GetParameter("SequenceNumber", DataHelper.LongMin2null(cargo.SequenceNumber)),
                    };
                count++;
                if (transaction == null)
                {
                    result = helper.ExecuteNonQuery(CommandType.Text, sql, parameters);
                }
                else
                {
                    result = helper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
                }
            }
            catch (DbException e)
            {
                throw new CouldNotSaveDataException("Could not update indataCargo=: SequenceNumber" + cargo.SequenceNumber.ToString() + "Feilmelding:" + e.Message, e);
            }
            // ExecuteNonQuery returns the number of affected rows. A count of 0 means no row has
            // that sequence number, for example an unknown or already deleted one, and this is
            // treated as a failed save rather than ignored.
            if (result == 0)
            {
                throw new CouldNotSaveDataException("Could not update indataCargo=: SequenceNumber=" + cargo.SequenceNumber.ToString());
            }
            Log.TraceExit();
        }

        public long SaveIndataCargo(InDataCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo);
            // SCOPE_IDENTITY() is SQL Server's last identity value in the current scope. The batch
            // therefore writes the new row's identity into the output parameter after the insert.
            // inndata_sekvensnummer is not inserted; cargo.SequenceNumber appears only in the
            // error messages.
            string sql = @"INSERT INTO inndata(inndata_status,inndata_dato, inndata_linje, inndata_lest_inn_ok, inndata_stemp_datotid) VALUES(" + DataHelper.GetParameterName("Status") + "," +
                               DataHelper.GetParameterName("Date")  + "," + DataHelper.GetParameterName("RegistrationString") + "," + DataHelper.GetParameterName("ReadOk") + "," + DataHelper.GetParameterName("DateAndTime") + ") SELECT " + DataHelper.GetParameterName("output") + " = SCOPE_IDENTITY()";
            long Identity;
            try
            {
                IDataHelper helper = DataHelper.GetDataHelperObject();
                IDataParameter[] parameters =
                    {
                        DataHelper.GetParameter("Status", DataHelper.IntMin2inull(cargo.Status))
                        , DataHelper.GetParameter("Date", DataHelper.DateTime2dbDateTimeFormat(cargo.Date))
                        , DataHelper.GetParameter("RegistrationString", cargo.RegistrationString)
                        , DataHelper.GetParameter("ReadOk", DataHelper.IntMin2inull(cargo.ReadOk))
                          ,DataHelper.GetParameter("DateAndTime", DataHelper.DateTime2dbDateTimeFormat(cargo.DateAndTime))
                        , DataHelper.GetParameter("output", GeneralDbType.BigInt, 8, ParameterDirection.Output)
                    };
                if (transaction == null)
                {
                    helper.ExecuteNonQuery(CommandType.Text, sql, parameters);
                }
                else
                {
                    helper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
                }
                // Index 5 is the "output" parameter, the last in the array. It is only filled
                // after ExecuteNonQuery has run, so reading it must stay after the execute call.
                Identity = (long)parameters[5].Value;
                count++;
            }
            catch (DbException e)
            {
                throw new CouldNotSaveDataException("Could not save cargo" + cargo.SequenceNumber.ToString() + "Feilmelding:" + e.Message, e);
            }
            // A long.MinValue identity is treated as a failed insert, even though no database
            // exception was raised.
            if (Identity == long.MinValue)
            {
                throw new CouldNotSaveDataException("Could not save cargo" + cargo.SequenceNumber.ToString());
            }
            Log.TraceExit(Identity);
            return Identity;
        }

        public InDataCargo GetIndataCargo(long sequencenumber, ITransactionHelper transaction)
        {
            Log.TraceEntry(sequencenumber);
            // SELECT * leaves column mapping to InnDataReader, which reads the columns by name or
            // position from the returned schema.
            string sql = @"SELECT * FROM inndata where inndata_sekvensnummer = " + DataHelper.GetParameterName("sequencenumber");
            IDataReader sqlReader = null;
            InDataCargo cargo = null;
            try
            {
                IDataHelper helper = DataHelper.GetDataHelperObject();
                IDataParameter[] parameters =
                    {
                        DataHelper.GetParameter("sequencenumber", sequencenumber)

                    };
                count++;
                if (transaction == null)
                {
                    sqlReader = helper.ExecuteReader(CommandType.Text, sql, parameters);
                }
                else
                {
                    sqlReader = helper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                }
                // Each row overwrites cargo, so if several rows matched, the last one read would
                // be returned. If no row matches, cargo stays null and the check below throws.
                while (sqlReader.Read())
                {
                    var reader = new InnDataReader(sqlReader);
                    cargo = new InDataCargo(reader.Status, reader.Dato, reader.Sekvensnummer, reader.RegistrationString, reader.ReadOk, reader.DateAndTime);
                }
            }
            catch (DbException e)
            {
                throw new CouldNotSaveDataException("Could not save cargo Feilmelding:" + e.Message, e);
            }
            finally
            {
                // Disposing in finally closes the reader both on success and when a DbException is
                // rethrown.
                if (sqlReader != null)
                {
                    sqlReader.Dispose();
                }
            }
            if (cargo == null)
            {
                throw new CouldNotSaveDataException("Could not get indataCargo with" + sequencenumber.ToString());
            }
            Log.TraceExit();
            return cargo;
        }

        /// <summary>
        /// Deletes every row stamped strictly before time; rows stamped exactly at time survive.
        /// Rows with a NULL stamp are not matched, because SQL comparisons with NULL are never
        /// true. Deleting zero rows is not treated as an error.
        /// </summary>
        public void DeleteIndataLessThanGivenDate( DateTime time, ITransactionHelper transaction)
        {
            Log.TraceEntry(time, transaction);
            string sql = @"Delete From inndata Where inndata_stemp_datotid < " + DataHelper.GetParameterName("time");
            try
            {
                IDataHelper helper = DataHelper.GetDataHelperObject();
                IDataParameter[] parameters =
                    {
                        DataHelper.GetParameter("time", DataHelper.DateTime2dbDateTimeFormat(time))

                    };
                if (transaction == null)
                {
                    helper.ExecuteNonQuery(CommandType.Text, sql, parameters);
                }
                else
                {
                    helper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
                }
            }
            catch (DbException e)
            {
                throw new CouldNotSaveDataException("Could not delete indata" + e.Message);
            }
            Log.TraceExit();
        }
    }
}
