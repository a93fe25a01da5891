/*
 * Reads and writes rows of the stillingskategori table, and checks whether a category number
 * exists or is still used by rows in the ansatt table. Each data method gets its own helper from
 * DataHelper and binds its values as named parameters built with GetParameterName and
 * GetParameter. When the caller passes a transaction, the statement runs inside it; when it passes
 * null, the statement runs on its own. Every method that opens a reader closes it in a finally
 * block, so a failing statement does not leave the reader open. Instances share nothing except the
 * static trace logger.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Calmeria.Cargo.Enhet;
using Calmeria.Cargo.Felles;
using Calmeria.DataAccess.Felles;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;

namespace Calmeria.DataAccess.Enhet
{
    public class StillingsKategoriSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// Shared by all instances; every public method logs its entry with its arguments and its
        /// exit with its result.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(StillingsKategoriSqlDB));

        /// <summary>
        /// Only traces the call, because the class keeps no per-instance state.
        /// </summary>
        public StillingsKategoriSqlDB()
        {
            Log.TraceEntry();
            Log.TraceExit();
        }

        /// <summary>
        /// Loads one category by number. A missing row and a database failure both reach the caller
        /// as CouldNotFetchDataException, because the DataNotFoundException raised inside the try
        /// is caught and wrapped by the catch below.
        /// </summary>
        public StillingskategoriCargo HentStillingsKategori(int positionCategoryNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionCategoryNr, transaction);
            StillingskategoriCargo returnValue;

            IDataReader reader = null;
            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataParameter[] dbParameters = new IDataParameter[]
            {
                DataHelper.GetParameter("positionCategoryNr", positionCategoryNr)
            };
            // Selects every column, and PositionCategoryReader then supplies the id and the name
            // that the cargo is built from.
            var sql = "select * from stillingskategori where stillingskategori_nr = " + DataHelper.GetParameterName("positionCategoryNr");
            try
            {
                // A null transaction runs the query standalone; otherwise the query is executed
                // through the given transaction.
                reader = transaction == null ? dh.ExecuteReader(CommandType.Text, sql, dbParameters) : dh.ExecuteReader(transaction, CommandType.Text, sql, dbParameters);

                // No first row means the number does not exist. Only the first row is used, and
                // any further rows are ignored.
                if (!reader.Read())
                {
                    var e = new DataNotFoundException("Angitt stillingskategori fantes ikke i databasen. Stillingskategori_nr = " + positionCategoryNr);
                    if (reader != null)
                        reader.Close();
                    throw e;
                }

                var positionCategoryReader = new PositionCategoryReader(reader);
                returnValue = new StillingskategoriCargo(positionCategoryReader.PositionCategoryId, positionCategoryReader.Name);
            }
            catch (Exception e)
            {
                // The DataNotFoundException thrown above also ends up here, so in that case the
                // caller sees it only as the inner exception.
                throw new CouldNotFetchDataException("Feil oppsto under henting av Stillingskategori_nr:" + positionCategoryNr, e);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            Log.TraceExit(returnValue);
            return returnValue;
        }

        /// <summary>
        /// Returns every category keyed by its number. Unlike HentStillingsKategori, this method
        /// has no catch, so errors reach the caller exactly as they were thrown.
        /// </summary>
        public GeneriskIdOgCargoListe<int, StillingskategoriCargo> ListStillingsKategorier(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            var stillingsKategoriDictionary = new Dictionary<int, StillingskategoriCargo>();
            var sql = "Select stillingskategori_nr, stillingskategori_navn from stillingskategori ORDER BY stillingskategori_nr ASC";

            try
            {
                reader = transaction == null
                                ? dh.ExecuteReader(CommandType.Text, sql)
                                : dh.ExecuteReader(transaction, CommandType.Text, sql);

                // Created once before the loop; after each Read it supplies the values of
                // whichever row the reader is positioned on.
                var readAmountOfJobs = new PositionCategoryReader(reader);
                while (reader.Read())
                {
                    var stillingsKategoriCargo =
                        new StillingskategoriCargo(readAmountOfJobs.PositionCategoryId, readAmountOfJobs.Name);

                    // Dictionary.Add throws ArgumentException if two rows share a number, which
                    // aborts the listing; the finally block still closes the reader.
                    stillingsKategoriDictionary.Add(readAmountOfJobs.PositionCategoryId, stillingsKategoriCargo);
                }
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            //returnerer stillingskategori-listen sorterte etter stillingskategori-identifikatoren i stigende rekkefølge
            var returnValue = new GeneriskIdOgCargoListe<int, StillingskategoriCargo>(stillingsKategoriDictionary, false);

            Log.TraceExit(returnValue);
            return returnValue;
        }

        /// <summary>
        /// Returns how many rows the DELETE removed, which is 0 when no category has that number.
        /// </summary>
        public int DeleteStillingsKategori(int nr, ITransactionHelper transaction)
        {
            Log.TraceEntry(nr, transaction);
            var dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            var returnValue = 0;
            var sql = "Delete from stillingskategori where stillingskategori_nr=" + DataHelper.GetParameterName("nr");
            try
            {
                var dbParameters = new[]
                {
                    DataHelper.GetParameter("nr", nr)
                };
                // The DELETE is run through ExecuteReader, and the reader is used only to obtain
                // the affected-row count.
                reader = transaction == null
                    ? dh.ExecuteReader(CommandType.Text, sql, dbParameters)
                    : dh.ExecuteReader(transaction, CommandType.Text, sql, dbParameters);

                // Read before the finally block closes the reader.
                returnValue = reader.RecordsAffected;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            Log.TraceExit(returnValue);

            return returnValue;
        }

        /// <summary>
        /// Inserts the cargo's number and name as a new row. The caller supplies the number; none
        /// is generated here. Nothing is returned, so the caller learns of a rejected insert only
        /// through an exception.
        /// </summary>
        public void NewStillingskategori(StillingskategoriCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            var dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            var sql = "Insert Into stillingskategori (stillingskategori_nr,stillingskategori_navn) Values(" +
                      DataHelper.GetParameterName("StillingskategoriNr") + "," +
                      DataHelper.GetParameterName("Navn") + ")";
            try
            {
                var dbParameters = new[]
                {
                    DataHelper.GetParameter("StillingskategoriNr", cargo.StillingskategoriNr),
                    DataHelper.GetParameter("Navn", cargo.Navn)
                };

                reader = transaction == null
                             ? dh.ExecuteReader(CommandType.Text, sql, dbParameters)
                             : dh.ExecuteReader(transaction, CommandType.Text, sql, dbParameters);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Renames the category identified by cargo.StillingskategoriNr and leaves the number
        /// unchanged. A number that matches no row updates nothing and raises no error.
        /// </summary>
        public void UpdateStillingsKategori(StillingskategoriCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            var dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            var sql = "UPDATE stillingskategori SET stillingskategori_navn = " +
                      DataHelper.GetParameterName("Navn") +
                      " WHERE stillingskategori_nr = " + DataHelper.GetParameterName("StillingskategoriNr");
            try
            {
                var dbParameters = new[]
                {
                    DataHelper.GetParameter("Navn", cargo.Navn),
                    DataHelper.GetParameter("StillingskategoriNr", cargo.StillingskategoriNr)
                };
                reader = transaction == null
                             ? dh.ExecuteReader(CommandType.Text, sql, dbParameters)
                             : dh.ExecuteReader(transaction, CommandType.Text, sql, dbParameters);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// True when at least one ansatt row uses the category, with rows whose ansatt_nr is
        /// -999999 left out of the count. For example, a count of 3 gives true and a count of 0
        /// gives false.
        /// </summary>
        public bool CheckIfStillingsKategoriIdIsInUse(int stillingsKategoriNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(stillingsKategoriNr, transaction);
            var dh = DataHelper.GetDataHelperObject();
            var dbParameter = new IDataParameter[]
            {
                DataHelper.GetParameter("stillingsKategoriNr", stillingsKategoriNr)
            };
            var sqlCommand = "SELECT COUNT(*) FROM ansatt WHERE stillingskategori_nr = " +
                             DataHelper.GetParameterName("stillingsKategoriNr") + " AND ansatt_nr <> -999999";
            var returnValue = Convert.ToInt32(transaction == null
                             ? dh.ExecuteScalar(CommandType.Text, sqlCommand, dbParameter)
                             : dh.ExecuteScalar(transaction, CommandType.Text, sqlCommand, dbParameter)) != 0;

            Log.TraceExit(returnValue);
            return returnValue;
        }

        /// <summary>
        /// True when the count of stillingskategori rows with this number is not zero. Unlike
        /// HentStillingsKategori, an absent number returns false instead of throwing.
        /// </summary>
        public bool CheckIfPositionCategoryNrExists(int positionCategoryNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionCategoryNr, transaction);
            var dh = DataHelper.GetDataHelperObject();

            var dbParameter = new IDataParameter[]
            {
                DataHelper.GetParameter("positionCategoryNr", positionCategoryNr)
            };

            var sqlCommand = "SELECT count(*) FROM stillingskategori WHERE stillingskategori_nr =" +
                             DataHelper.GetParameterName("positionCategoryNr");

            var returnValue = Convert.ToInt32(transaction == null
                                                   ? dh.ExecuteScalar(CommandType.Text, sqlCommand, dbParameter)
                                                   : dh.ExecuteScalar(transaction, CommandType.Text, sqlCommand,
                                                                      dbParameter)) != 0;

            Log.TraceExit(returnValue);
            return returnValue;
        }
    }
}
