/*
 * Reads and writes rows of the TransaksjonsKontroll table, which records exported transaction
 * batches with their counts, sums, file names and period. BackupOldExportReader wraps an
 * IDataReader and turns the current row's columns into typed values. BackupOldExportSqlDB builds
 * parameterised SQL and runs it through an IDataHelper, either on its own or inside the caller's
 * transaction, then maps each row into a BackupOldExportCargo. It fetches one row by sequence id,
 * inserts a row and returns its new identity, and lists rows whose timestamp date falls in a
 * range, optionally for one user. Errors are rethrown as CouldNotFetchDataException, and readers
 * are closed in finally blocks.
 */
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Integration.Export;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using System;
using System.Collections.Generic;
using System.Data;

namespace Calmeria.DataAccess.Integration
{
    /// <summary>
    /// Typed view over one TransaksjonsKontroll row. The enum type is handed to the base class, and
    /// each getter turns a member's ordinal into a column position through indexArray. It then
    /// converts the raw value with a DataHelper Null2 helper, so callers get plain int, long,
    /// double, string or DateTime values rather than DBNull. Getters read whatever row the wrapped
    /// reader is positioned on, so they are only meaningful after Read has returned true.
    /// </summary>
    internal class BackupOldExportReader : DataReaderWrapper
    {
        /// <summary>
        /// Member ordinals are what the getters index indexArray with; reading another column needs
        /// a new member here and a matching getter below.
        /// </summary>
        enum BackupOldExportReaderEnum { SekvensId, TransType, Navn, BrukerId, Tidspunkt, AntallTranser, SumTimer, SumAntall, OrginalFil, KopiFil, PeriodeFraDato, PeriodeTilDato }

        public BackupOldExportReader(IDataReader reader)
            : base(reader, typeof(BackupOldExportReaderEnum))
        {
        }
        public int SekvensId { get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)BackupOldExportReaderEnum.SekvensId]]); } }
        public string TransType { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)BackupOldExportReaderEnum.TransType]]); } }
        public string Navn { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)BackupOldExportReaderEnum.Navn]]); } }
        public string BrukerID { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)BackupOldExportReaderEnum.BrukerId]]); } }
        public DateTime Tidspunkt { get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)BackupOldExportReaderEnum.Tidspunkt]]); } }
        public long AntallTranser { get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)BackupOldExportReaderEnum.AntallTranser]]); } }
        public double SumTimer { get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)BackupOldExportReaderEnum.SumTimer]]); } }
        public double SumAntall { get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)BackupOldExportReaderEnum.SumAntall]]); } }
        public string OrginalFil { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)BackupOldExportReaderEnum.OrginalFil]]); } }
        public string KopiFil { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)BackupOldExportReaderEnum.KopiFil]]); } }
        public DateTime PeriodeFraDato { get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)BackupOldExportReaderEnum.PeriodeFraDato]]); } }
        public DateTime PeriodeTilDato { get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)BackupOldExportReaderEnum.PeriodeTilDato]]); } }
    }

    public class BackupOldExportSqlDB : AbstractDataAccess
    {

        /// <summary>
        /// Shared trace logger used for the entry and exit tracing in each method of this class.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(BackupOldExportSqlDB));

        public BackupOldExportSqlDB()
        {
            Log.TraceEntry();
            Log.TraceExit();
        }

        // Gets backupOldExport
        public BackupOldExportCargo GetBackupOldExport(int exportId, string managerId, ITransactionHelper transaction)
        {
            // Returns the row whose sekvensid equals exportId, further limited to brukerid =
            // managerId when managerId is non-empty; a null or empty managerId matches any user.
            // If no row matches, the result is null. If several rows match, each one overwrites
            // retVal, so the last row read is returned.
            Log.TraceEntry(new object[] { exportId, transaction });
            IDataHelper dh = DataHelper.GetDataHelperObject();
            var reader = (IDataReader)null;
            var retVal = (BackupOldExportCargo)null;

            // The base query always filters on sekvensid; the user clause is appended only when
            // needed, and its parameter is added in the same branch so SQL placeholders and
            // parameters stay in step.
            var sql = @"SELECT sekvensid, transtype, navn, brukerid, tidspunkt, antalltranser, sumtimer, sumantall, orginalfil, 
                kopifil, periodefradato, periodetildato FROM TransaksjonsKontroll WHERE sekvensid = " + DataHelper.GetParameterName("exportId");

            try
            {
                var parameters = new List<IDataParameter>() { DataHelper.GetParameter("exportId", exportId) };

                if (!string.IsNullOrEmpty(managerId))
                {
                    sql += @" AND brukerid = " + DataHelper.GetParameterName("managerId");
                    parameters.Add(DataHelper.GetParameter("managerId", managerId));
                }

                // With no transaction the helper runs the command on its own; otherwise the
                // overload taking the caller's transaction is used.
                reader = transaction == null ? dh.ExecuteReader(CommandType.Text, sql, parameters.ToArray()) :
                                               dh.ExecuteReader(transaction, CommandType.Text, sql, parameters.ToArray());

                // The wrapper is built once before the loop; its getters read from whichever row
                // reader.Read last advanced to.
                BackupOldExportReader backupOldExportReader = new BackupOldExportReader(reader);

                while (reader.Read())
                {
                    retVal = new BackupOldExportCargo(backupOldExportReader.SekvensId,
                                                      backupOldExportReader.TransType,
                                                      backupOldExportReader.Navn,
                                                      backupOldExportReader.BrukerID,
                                                      backupOldExportReader.Tidspunkt,
                                                      backupOldExportReader.AntallTranser,
                                                      backupOldExportReader.SumTimer,
                                                      backupOldExportReader.SumAntall,
                                                      backupOldExportReader.OrginalFil,
                                                      backupOldExportReader.KopiFil,
                                                      backupOldExportReader.PeriodeFraDato,
                                                      backupOldExportReader.PeriodeTilDato);
                }
            }
            catch (System.Data.Common.DbException dbEx)
            {
                // DbException is caught first so database failures get this message; the next
                // catch wraps anything else, such as conversion errors from the getters, with the
                // original as inner exception.
                throw new CouldNotFetchDataException("Get backup old Export Setup Failed " + dbEx.Message);
            }
            catch (Exception ex)
            {
                throw new CouldNotFetchDataException("Error while retrieving Get backup old Export setup: ", ex);
            }
            finally
            {
                // Closes the reader whether the query succeeded or threw; it is still null if
                // ExecuteReader itself failed.
                if (reader != null) { reader.Close(); }
            }
            Log.TraceExit(retVal);
            return retVal;
        }

        /// <summary>
        /// Inserts a TransaksjonsKontroll row from the cargo and returns the identity value the
        /// database generated for it; the cargo's SekvensId is not written. BrukerID, OrginalFil
        /// and KopiFil pass through EmptyString2Null, and the three numeric totals pass through
        /// DoubleMinToDBNull before binding.
        /// </summary>
        public int NewBackupOldExport(BackupOldExportCargo backupOldExportCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { backupOldExportCargo, transaction });
            IDataHelper dh = DataHelper.GetDataHelperObject();

            Int32 exportId;
            // One batch runs the INSERT and then assigns SCOPE_IDENTITY() to the output parameter.
            // The new id therefore comes back in the same round trip and reflects only the insert
            // in this scope, not one made by a trigger or another session.
            var sql = @"INSERT INTO TransaksjonsKontroll " +
            @" ( TransType, Navn, BrukerId, Tidspunkt, AntallTranser, SumTimer, SumAntall, OrginalFil, KopiFil, PeriodeFraDato, PeriodeTilDato ) VALUES (" +
            DataHelper.GetParameterName("TransType") + "," +
            DataHelper.GetParameterName("Navn") + "," +
            DataHelper.GetParameterName("BrukerID") + "," +
            DataHelper.GetParameterName("Tidspunkt") + "," +
            DataHelper.GetParameterName("AntallTranser") + "," +
            DataHelper.GetParameterName("SumTimer") + "," +
            DataHelper.GetParameterName("SumAntall") + "," +
            DataHelper.GetParameterName("OrginalFil") + "," +
            DataHelper.GetParameterName("KopiFil") + "," +
            DataHelper.GetParameterName("PeriodeFraDato") + "," +
            DataHelper.GetParameterName("PeriodeTilDato") + ") " +
            @"SELECT " + DataHelper.GetParameterName("output") + " = SCOPE_IDENTITY()";

            try
            {
                // The output parameter must stay the twelfth entry, because the id is read back by
                // position from paramArray[11] after execution.
                var paramArray = new IDataParameter[]{
                    DataHelper.GetParameter("TransType", backupOldExportCargo.TransType),
                    DataHelper.GetParameter("Navn", backupOldExportCargo.Navn),
                    DataHelper.GetParameter("BrukerID", DataHelper.EmptyString2Null(backupOldExportCargo.BrukerID)),
                    DataHelper.GetParameter("Tidspunkt", DataHelper.DateTime2dbDateTimeFormat(backupOldExportCargo.Tidspunkt)),
                    DataHelper.GetParameter("AntallTranser", DataHelper.DoubleMinToDBNull(backupOldExportCargo.AntallTranser)),
                    DataHelper.GetParameter("SumTimer", DataHelper.DoubleMinToDBNull(backupOldExportCargo.SumTimer)),
                    DataHelper.GetParameter("SumAntall", DataHelper.DoubleMinToDBNull(backupOldExportCargo.SumAntall)),
                    DataHelper.GetParameter("OrginalFil", DataHelper.EmptyString2Null(backupOldExportCargo.OrginalFil)),
                    DataHelper.GetParameter("KopiFil", DataHelper.EmptyString2Null(backupOldExportCargo.KopiFil)),
                    DataHelper.GetParameter("PeriodeFraDato", DataHelper.DateTime2dbDateTimeFormat(backupOldExportCargo.PeriodeFraDato)),
                    DataHelper.GetParameter("PeriodeTilDato", DataHelper.DateTime2dbDateTimeFormat(backupOldExportCargo.PeriodeTilDato)),
                    DataHelper.GetParameter("output", GeneralDbType.Int, 4, ParameterDirection.Output)
                 };
                if (transaction == null)
                {
                    dh.ExecuteNonQuery(CommandType.Text, sql, paramArray);
                }
                else
                {
                    dh.ExecuteNonQuery(transaction, CommandType.Text, sql, paramArray);
                }
                // The value is unboxed straight to int; if the output came back as DBNull, the
                // cast throws and the general catch below wraps it as CouldNotFetchDataException.
                exportId = (int)paramArray[11].Value;

            }
            catch (System.Data.Common.DbException dbEx)
            {
                throw new CouldNotFetchDataException("Insert back up old Export Setup Failed " + dbEx.Message);
            }
            catch (Exception ex)
            {
                throw new CouldNotFetchDataException("Error while inserting back up old Export Setup : ", ex);
            }
            Log.TraceExit(exportId);
            return exportId;
        }

        // list Backup Old export
        public GeneriskIdOgCargoListe<int, BackupOldExportCargo> ListBackupOldExportForGivenDateRange(DateTime fraDato,
                                                                                                       DateTime tilDato,
                                                                                                       ITransactionHelper transaction)
        {
            // Returns every row whose Tidspunkt date lies between fraDato and tilDato inclusive,
            // keyed 1, 2, 3 and so on in the order the reader yields them. No matching rows gives
            // an empty list, not null.
            Log.TraceEntry(new object[] { fraDato, tilDato, transaction });
            IDataHelper dh = DataHelper.GetDataHelperObject();
            var reader = (IDataReader)null;
            int counter = 1;
            var returDictionary = new Dictionary<int, BackupOldExportCargo>();
            var GeneriskIdOgCargoListe = (GeneriskIdOgCargoListe<int, BackupOldExportCargo>)null;

            // Casting Tidspunkt to DATE drops its time of day, and both bounds are passed as
            // .Date, so BETWEEN compares whole days: a row stamped late in the evening of tilDato
            // is still included. If fraDato is later than tilDato, nothing matches. There is no
            // ORDER BY, so row order is whatever the database returns.
            var sql = @"SELECT * FROM TransaksjonsKontroll where CAST(Tidspunkt AS DATE) BETWEEN " + DataHelper.GetParameterName("fraDato")
                    + " AND " + DataHelper.GetParameterName("tilDato");
            try
            {
                var paramArray = new IDataParameter[] {
                    DataHelper.GetParameter("fraDato",  DataHelper.DateTime2dbDateTimeFormat(fraDato.Date)),
                    DataHelper.GetParameter("tilDato", DataHelper.DateTime2dbDateTimeFormat(tilDato.Date)) };

                if (transaction == null)
                {
                    reader = dh.ExecuteReader(CommandType.Text, sql, paramArray);
                }
                else
                {
                    reader = dh.ExecuteReader(transaction, CommandType.Text, sql, paramArray);
                }

                BackupOldExportReader backupOldExportReader = new BackupOldExportReader(reader);

                while (reader.Read())
                {
                    var retVal = new BackupOldExportCargo(backupOldExportReader.SekvensId,
                                                          backupOldExportReader.TransType,
                                                          backupOldExportReader.Navn,
                                                          backupOldExportReader.BrukerID,
                                                          backupOldExportReader.Tidspunkt,
                                                          backupOldExportReader.AntallTranser,
                                                          backupOldExportReader.SumTimer,
                                                          backupOldExportReader.SumAntall,
                                                          backupOldExportReader.OrginalFil,
                                                          backupOldExportReader.KopiFil,
                                                          backupOldExportReader.PeriodeFraDato,
                                                          backupOldExportReader.PeriodeTilDato);
                    // Keys come from a running counter starting at 1, not from SekvensId, so they
                    // are unique within one call and carry no database meaning.
                    returDictionary.Add(counter, retVal);
                    counter++;
                }
            }
            catch (System.Data.Common.DbException dbEx)
            {
                throw new CouldNotFetchDataException("List All backup old Export Setup  Failed " + dbEx.Message);
            }
            catch (Exception ex)
            {
                throw new CouldNotFetchDataException("Error while retreiving All backup old Export setup list: ", ex);
            }
            finally
            {
                if (reader != null) { reader.Close(); }
            }
            // The result list is built only after the finally block has closed the reader.
            GeneriskIdOgCargoListe = new GeneriskIdOgCargoListe<int, BackupOldExportCargo>(returDictionary, false);
            Log.TraceExit(GeneriskIdOgCargoListe);
            return GeneriskIdOgCargoListe;
        }

        public GeneriskIdOgCargoListe<int, BackupOldExportCargo> ListBackupOldExportForGivenDateRangeByUser(DateTime fraDato,
                                                                                                           DateTime tilDato,
                                                                                                           string userId,
                                                                                                           ITransactionHelper transaction)
        {
            // Same whole-day range listing as the method above, but also requiring BrukerId to
            // equal userId; the user parameter comes from DataHelper.GetUserIdParam rather than
            // GetParameter.
            Log.TraceEntry(new object[] { fraDato, tilDato, userId, transaction });
            IDataHelper dh = DataHelper.GetDataHelperObject();
            var reader = (IDataReader)null;
            int counter = 1;
            var returDictionary = new Dictionary<int, BackupOldExportCargo>();
            var GeneriskIdOgCargoListe = (GeneriskIdOgCargoListe<int, BackupOldExportCargo>)null;

            // The placeholder names userId0, fraDato and tilDato must match the names given to the
            // three parameters below.
            var sql = @"SELECT * FROM TransaksjonsKontroll WHERE BrukerId=" + DataHelper.GetParameterName("userId0") + @" AND CAST(Tidspunkt AS DATE)
                                BETWEEN " + DataHelper.GetParameterName("fraDato") + " AND " + DataHelper.GetParameterName("tilDato");
            try
            {
                var paramArray = new IDataParameter[] { DataHelper.GetUserIdParam("userId0", userId),
                                                        DataHelper.GetParameter("fraDato",DataHelper.DateTime2dbDateTimeFormat(fraDato.Date)),
                                                        DataHelper.GetParameter("tilDato", DataHelper.DateTime2dbDateTimeFormat(tilDato.Date)) };
                if (transaction == null)
                {
                    reader = dh.ExecuteReader(CommandType.Text, sql, paramArray);
                }
                else
                {
                    reader = dh.ExecuteReader(transaction, CommandType.Text, sql, paramArray);
                }
                BackupOldExportReader backupOldExportReader = new BackupOldExportReader(reader);

                while (reader.Read())
                {
                    var retVal = new BackupOldExportCargo(backupOldExportReader.SekvensId,
                                                          backupOldExportReader.TransType,
                                                          backupOldExportReader.Navn,
                                                          backupOldExportReader.BrukerID,
                                                          backupOldExportReader.Tidspunkt,
                                                          backupOldExportReader.AntallTranser,
                                                          backupOldExportReader.SumTimer,
                                                          backupOldExportReader.SumAntall,
                                                          backupOldExportReader.OrginalFil,
                                                          backupOldExportReader.KopiFil,
                                                          backupOldExportReader.PeriodeFraDato,
                                                          backupOldExportReader.PeriodeTilDato);
                    returDictionary.Add(counter, retVal);
                    counter++;
                }

            }
            catch (System.Data.Common.DbException dbEx)
            {
                // Here the DbException is kept as the inner exception as well as having its
                // message appended.
                throw new CouldNotFetchDataException("List All backup old Export Setup Failed " + dbEx.Message, dbEx);
            }
            catch (Exception ex)
            {
                throw new CouldNotFetchDataException("Error while retreiving All backup old Export setup list: ", ex);
            }
            finally
            {
                if (reader != null) { reader.Close(); }
            }
            GeneriskIdOgCargoListe = new GeneriskIdOgCargoListe<int, BackupOldExportCargo>(returDictionary, false);
            Log.TraceExit(GeneriskIdOgCargoListe);
            return GeneriskIdOgCargoListe;
        }
    }
}
