/*
 * Reads and writes period types (table periode_type) and the periods that belong to them (table
 * periode) through static methods that each build one SQL statement, bind named parameters from
 * DataHelper, and run it. Every method takes an optional ITransactionHelper: when it is null the
 * statement runs on its own through the data helper, otherwise it runs inside the caller's
 * transaction. A caller that passes the same transaction to several calls, for example getting the
 * next type number and then inserting a type with it, gets them in one unit of work. Rows are
 * mapped to cargo objects through PeriodeReader and PeriodeTypeReader, except one query that lets
 * Dapper map aliased columns. Readers are closed in finally blocks, so they are released even when
 * mapping throws.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Dapper;

using Calmeria.Cargo.AnsattTilordning;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using Calmeria.DataAccess.Shared;

using SupportLibrary.Data;
using SupportLibrary.Logging;

namespace Calmeria.DataAccess.Grunndata
{
    [Log]
    public class PeriodSqlDb : AbstractDataAccess
    {
        /// <summary>
        /// Shared by the constructor only; every data method is static and does not touch it.
        /// </summary>
        private static readonly ITraceLog _log = LogHelper.GetTraceLogger(typeof(PeriodSqlDb));

        /// <summary>
        /// Instances carry no state; the constructor only writes entry and exit trace lines.
        /// </summary>
        public PeriodSqlDb()
        {
            _log.TraceEntry();

            _log.TraceExit();
        }

        /// <summary>
        /// Henter ut neste ledige periodenummer fra databasen.
        /// </summary>
        public static int GetNextAvailablePeriodTypeId(ITransactionHelper transaction)
        {
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            int returnValue;
            // Returns one past the highest existing number, not the lowest gap: with numbers 1, 2
            // and 5 in the table the result is 6.
            string nextPeriodTypeId = "select max(periode_type_nr)+1 from periode_type";

            try
            {
                reader = (null == transaction) ? dataHelper.ExecuteReader(CommandType.Text, nextPeriodTypeId) : dataHelper.ExecuteReader(transaction, CommandType.Text, nextPeriodTypeId);
                reader.Read();
                // On an empty table max() yields NULL, so NULL+1 is NULL too; the int.MinValue
                // check below is what turns that case into 0.
                returnValue = DataHelper.Null2IntMin(reader[0]);
                if (returnValue == int.MinValue)
                {
                    returnValue = 0;
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            // The number is only read here, not reserved, so the insert that uses it must follow
            // in the caller's flow, ideally under the same transaction.
            return returnValue;
        }

        /// <summary>
        /// Check if the periodTypeName already exist.
        /// </summary>
        /// <param name="periodTypeId">The Period id</param>
        /// <param name="periodTypeName">The period name</param>
        /// <param name="transaction">The transaction helper</param>
        /// <returns>True if the name already is in use, else false.</returns>
        public static bool CheckIfPeriodTypeNameExist(int periodTypeId, string periodTypeName, ITransactionHelper transaction)
        {
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataParameter[] parameters =
                new[] {
                        DataHelper.GetParameter("periodTypeID", periodTypeId),
                        DataHelper.GetParameter("periodTypeName", DataHelper.EmptyString2Null(periodTypeName))
                };

            // The row with periodTypeId itself is excluded so that saving a type under its current
            // name is not reported as a clash: with type 3 named "Uke", checking (3, "Uke") counts
            // 0 and returns false, while (4, "Uke") counts 1 and returns true.
            string sql = "SELECT COUNT(*) " +
                "FROM periode_type " +
                "WHERE periode_type_nr <> " + DataHelper.GetParameterName("periodTypeID") + " " +
                "AND periode_type_navn = " + DataHelper.GetParameterName("periodTypeName");

            var scalarReturnValue = null == transaction
                ? dataHelper.ExecuteScalar(CommandType.Text, sql, parameters)
                : dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters);

            // If the name parameter ends up as NULL, the = comparison matches no row in standard
            // SQL, so the count is 0 and the method returns false.
            return Convert.ToInt32(scalarReturnValue) != 0;
        }

        /// <summary>
        /// Returns true when at least one row in deadline_setups_type points at setupId through
        /// period_setup_id, letting a caller refuse to remove a setup that deadline setups still
        /// use.
        /// </summary>
        public static bool PeriodSetupIdIsInUseByDeadlineSetups(int setupId, ITransactionHelper transaction)
        {
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataParameter[] parameters =
                new[] {
                        DataHelper.GetParameter("setupId", setupId)
                };

            string sql = "SELECT COUNT(*) " +
                "FROM deadline_setups_type " +
                "WHERE period_setup_id = " + DataHelper.GetParameterName("setupId");

            int returnValue = null == transaction
                ? Convert.ToInt32(dataHelper.ExecuteScalar(CommandType.Text, sql, parameters))
                : Convert.ToInt32(dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters));
            return returnValue != 0;
        }

        /// <summary>
        /// Lager ny periodetype i databasen.
        /// </summary>
        public static void NewPeriodType(PeriodeTypeCargo periodTypeCargo, ITransactionHelper transaction)
        {
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // Only the number, name and type columns are written; the other periode_type columns
            // that ListPeriodeType reads are left to their database defaults. The number is not
            // generated here, the caller supplies it, for instance from
            // GetNextAvailablePeriodTypeId.
            string sql = "INSERT INTO periode_type (periode_type_nr, periode_type_navn, periode_type_type) " +
                "VALUES (" +
                DataHelper.GetParameterName("PeriodeTypeNr") + "," +
                DataHelper.GetParameterName("PeriodeTypeNavn") + "," +
                DataHelper.GetParameterName("PeriodeTypeType") +
                ")";

            IDataParameter[] parameters =
                new[] {
                        DataHelper.GetParameter("PeriodeTypeNr", periodTypeCargo.PeriodeTypeNr),
                        DataHelper.GetParameter("PeriodeTypeNavn", DataHelper.EmptyString2Null(periodTypeCargo.PeriodeTypeNavn)),
                        DataHelper.GetParameter("PeriodeTypeType", DataHelper.IntMin2inull(periodTypeCargo.PeriodeTypeType))
                };

            if (null == transaction)
                dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
            else
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
        }

        /// <summary>
        /// Oppdaterer periodetype i databasen.
        /// </summary>
        public static void UpdatePeriodType(PeriodeTypeCargo periodTypeCargo, ITransactionHelper transaction)
        {
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // Rewrites name and type for the row keyed by PeriodeTypeNr; no row count is returned,
            // so an unknown number changes nothing and raises no error.
            string sql = "UPDATE periode_type " +
                "SET periode_type_navn=" + DataHelper.GetParameterName("PeriodeTypeNavn") + ", " +
                "periode_type_type=" + DataHelper.GetParameterName("PeriodeTypeType") + " " +
                "WHERE periode_type_nr=" + DataHelper.GetParameterName("PeriodeTypeNr");

            // Parameters are named, so their order in this array need not follow the order in the
            // SQL text.
            IDataParameter[] parameters =
                new[] {
                        DataHelper.GetParameter("PeriodeTypeNavn", DataHelper.EmptyString2Null(periodTypeCargo.PeriodeTypeNavn)),
                        DataHelper.GetParameter("PeriodeTypeType", DataHelper.IntMin2inull(periodTypeCargo.PeriodeTypeType)),
                        DataHelper.GetParameter("PeriodeTypeNr", periodTypeCargo.PeriodeTypeNr)
                };

            if (null == transaction)
                dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
            else
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
        }

        /// <summary>
        /// Sletter periodetypen med nummer periodTypeId.
        /// </summary>
        /// <returns>Number of deleted rows</returns>
        public static int DeletePeriodType(int periodTypeId, ITransactionHelper transaction)
        {
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // Removes only the type row; the periods of the type are in periode and are removed by
            // DeletePeriod, which is keyed on the same type number. Returns 0 when no type has
            // that number.
            string sql = "DELETE FROM periode_type WHERE periode_type_nr=" + DataHelper.GetParameterName("periodTypeID");

            IDataParameter[] parameters =
                new[] {
                        DataHelper.GetParameter("periodTypeID", periodTypeId)
                };

            return null == transaction
                ? dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters)
                : dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
        }

        /// <summary>
        /// Lager ny periode i databasen.
        /// </summary>
        public static void NewPeriod(PeriodeCargo periodCargo, ITransactionHelper transaction)
        {
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // The seven columns are listed in the same order as the parameter names; dates are
            // converted by DateTime2dbDateTimeFormat and the two flags are stored as integers
            // through Bool2Int.
            string sql = "INSERT INTO periode (periode_nr,periode_type_nr,periode_navn,periode_start_dato,periode_slutt_dato,periode_godkjent,periode_overfort) VALUES(" +
                DataHelper.GetParameterName("PeriodeNr") + "," + DataHelper.GetParameterName("PeriodeType") + "," +
                DataHelper.GetParameterName("Navn") + "," + DataHelper.GetParameterName("FraDato") + "," +
                DataHelper.GetParameterName("TilDato") + "," + DataHelper.GetParameterName("Godkjent") + "," + DataHelper.GetParameterName("Overfort") + ")";

            IDataParameter[] parameters =
                new[] {
                        DataHelper.GetParameter("PeriodeNr", periodCargo.PeriodeNr),
                        DataHelper.GetParameter("PeriodeType", periodCargo.PeriodeType),
                        DataHelper.GetParameter("Navn", DataHelper.EmptyString2Null(periodCargo.Navn)),
                        DataHelper.GetParameter("FraDato", DataHelper.DateTime2dbDateTimeFormat(periodCargo.FraDato)),
                        DataHelper.GetParameter("TilDato", DataHelper.DateTime2dbDateTimeFormat(periodCargo.TilDato)),
                        DataHelper.GetParameter("Godkjent", DataHelper.Bool2Int(periodCargo.Godkjent)),
                        DataHelper.GetParameter("Overfort", DataHelper.Bool2Int(periodCargo.Overfort))
                    };

            if (null == transaction)
                dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
            else
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
        }

        /// <summary>
        /// Sletter alle periodene i periodetypen periodTypeId.
        /// </summary>
        /// <returns>Number of deleted rows</returns>
        public static int DeletePeriod(int periodTypeId, ITransactionHelper transaction)
        {
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // Despite the singular name, this removes every period of the given type and returns
            // how many rows went, for example 12 for a type with twelve periods.
            string sql = "DELETE FROM periode WHERE periode_type_nr=" + DataHelper.GetParameterName("periodTypeID");

            IDataParameter[] parameters =
                new[] {
                        DataHelper.GetParameter("periodTypeID", periodTypeId)
                    };

            return null == transaction
                ? dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters)
                : dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
        }

        /// <summary>
        /// Collects information about a specific period based on periodId
        /// </summary>
        /// <param name="periodId">PeriodId to fetch</param>
        /// <param name="transaction">A TransactionHelper object</param>
        public static PeriodeCargo GetPeriodById(int periodId, ITransactionHelper transaction)
        {
            IDataReader reader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // Only the first row is mapped; if no period has this number the method returns null
            // rather than throwing, so callers must check for null.
            string sql = $"SELECT * FROM periode WHERE periode_nr={DataHelper.GetParameterName("periodId")}";
            try
            {
                IDataParameter[] parameters =
                    new[] { DataHelper.GetParameter("periodId", periodId) };

                reader = null == transaction ? dataHelper.ExecuteReader(CommandType.Text, sql, parameters) : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                PeriodeReader periodeReader = new PeriodeReader(reader);
                PeriodeCargo periodeCargo = null;
                if (periodeReader.Read())
                {
                    periodeCargo = new PeriodeCargo(periodeReader.PeriodeNr,
                        periodeReader.PeriodeType,
                        periodeReader.Navn,
                        periodeReader.FraDato,
                        periodeReader.TilDato,
                        periodeReader.Godkjent,
                        periodeReader.Overfort);
                }
                // Returning from inside try still runs the finally block, so the reader is closed
                // before the caller gets the cargo.
                return periodeCargo;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Henter alle periodene som finnes i en periodetype
        /// </summary>
        /// <param name="transaction">If this is set, the query is included in a systemwide transaction</param>
        public static PeriodeCargoListe GetPeriodForPeriodType(int periodTypeId, ITransactionHelper transaction)
        {
            PeriodeCargoListe periodeCargoListe = new PeriodeCargoListe();
            IDataReader reader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // Rows come back sorted by start date, which fixes the keys handed out below.
            string sql = "SELECT * FROM periode WHERE periode_type_nr=" + DataHelper.GetParameterName("periodTypeID") + " order by periode_start_dato";
            try
            {
                IDataParameter[] parameters =
                    new[] { DataHelper.GetParameter("periodTypeID", periodTypeId) };

                reader = null == transaction ? dataHelper.ExecuteReader(CommandType.Text, sql, parameters) : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                // Keys start at 1 and follow the start-date order: with three periods the earliest
                // is stored under 1 and the latest under 3.
                int tempIndex = 1;
                PeriodeReader periodeReader = new PeriodeReader(reader);
                while (reader.Read())
                {
                    PeriodeCargo periodeCargo = new PeriodeCargo(periodeReader.PeriodeNr,
                        periodeReader.PeriodeType,
                        periodeReader.Navn,
                        periodeReader.FraDato,
                        periodeReader.TilDato,
                        periodeReader.Godkjent,
                        periodeReader.Overfort);

                    periodeCargoListe.Add(tempIndex, periodeCargo);
                    tempIndex++;
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            return periodeCargoListe;
        }

        public static List<PeriodeCargo> ListNumberOfPeriodsUpToDateForPeriodType(int periodTypeId, int nrOfPeriods, DateTime endDate, ITransactionHelper transaction)
        {
            // Column aliases equal the PeriodeCargo property names, which is how Dapper fills the
            // objects. The count is written into the SQL text as an int, while type and date go as
            // @ parameters taken from the anonymous object. Only periods ending strictly before
            // endDate qualify, newest start first: with nrOfPeriods 2 and five qualifying periods,
            // the two latest are returned, latest first. An nrOfPeriods of 0 gives an empty list.
            string sql = $@"SELECT TOP {nrOfPeriods}
                                    periode_nr as PeriodeNr, periode_type_nr as PeriodeType, periode_navn as Navn, periode_start_dato as FraDato,
                                    periode_slutt_dato as TilDato, periode_godkjent as Godkjent, periode_overfort as Overfort
                                FROM periode
                                WHERE periode_type_nr=@periodTypeId AND periode_slutt_dato < @endDate
                                ORDER BY periode_start_dato DESC";

            return DapperHelper.Query<PeriodeCargo>(sql, new { periodTypeId, endDate }, transaction).AsList();
        }

        /// <summary>
        /// Henter alle periodene
        /// </summary>
        /// <param name="transaction">If this is set, the query is included in a systemwide transaction</param>
        public static PeriodeCargoListe ListPeriods(ITransactionHelper transaction)
        {
            PeriodeCargoListe periodeCargoListe = new PeriodeCargoListe();
            IDataReader reader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // Covers all period types; keys are again numbered from 1 in start-date order across
            // the whole table.
            string sql = "select * from periode order by periode_start_dato";
            try
            {
                reader = null == transaction ? dataHelper.ExecuteReader(CommandType.Text, sql) : dataHelper.ExecuteReader(transaction, CommandType.Text, sql);
                int tempIndex = 1;
                PeriodeReader periodeReader = new PeriodeReader(reader);
                while (reader.Read())
                {
                    PeriodeCargo periodeCargo = new PeriodeCargo(periodeReader.PeriodeNr,
                        periodeReader.PeriodeType,
                        periodeReader.Navn,
                        periodeReader.FraDato,
                        periodeReader.TilDato,
                        periodeReader.Godkjent,
                        periodeReader.Overfort);

                    periodeCargoListe.Add(tempIndex, periodeCargo);
                    tempIndex++;
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            return periodeCargoListe;
        }

        /// <summary>
        /// Deletes periods of every type whose end date is on or before endsBefore; unlike the
        /// strict &lt; in ListNumberOfPeriodsUpToDateForPeriodType, a period ending exactly at the
        /// limit is included.
        /// </summary>
        public static void DeletePeriods(DateTime endsBefore, ITransactionHelper transaction)
        {
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataParameter[] parameters =
                new[] { DataHelper.GetParameter("endsBefore", endsBefore)
                    };

            string sql = "DELETE FROM periode WHERE periode_slutt_dato <= " + DataHelper.GetParameterName("endsBefore");
            if (null == transaction)
                dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
            else
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
        }

        /// <summary>
        /// Collects information about all period types
        /// </summary>
        /// <param name="transaction">A TransactionHelper object</param>
        public static GeneriskIdOgCargoListe<int, PeriodeTypeCargo> ListPeriodeType(ITransactionHelper transaction)
        {
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            // Keyed by period type number; Dictionary.Add throws ArgumentException if the same
            // number appears twice in the result.
            var cargoList = new Dictionary<int, PeriodeTypeCargo>();

            // No ORDER BY, so the order in which types are read is left to the database.
            string sql = "Select * from periode_type";
            try
            {
                reader = null == transaction ? dataHelper.ExecuteReader(CommandType.Text, sql) : dataHelper.ExecuteReader(transaction, CommandType.Text, sql);
                PeriodeTypeReader periodeTypeReader = new PeriodeTypeReader(reader);

                while (reader.Read())
                {
                    PeriodeTypeCargo periodeTypeCargo = new PeriodeTypeCargo(
                        periodeTypeReader.PeriodeTypeNr,
                        periodeTypeReader.PeriodeTypeNavn,
                        periodeTypeReader.PeriodeTypeType,
                        periodeTypeReader.PeriodeTypeStartDag,
                        periodeTypeReader.PeriodeTypeAntall,
                        periodeTypeReader.AvrundResMedGrense,
                        periodeTypeReader.AvrundResTil);
                    cargoList.Add(periodeTypeCargo.PeriodeTypeNr, periodeTypeCargo);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            return new GeneriskIdOgCargoListe<int, PeriodeTypeCargo>(cargoList, false);
        }
    }
}
