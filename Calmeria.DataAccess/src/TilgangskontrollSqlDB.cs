/*
 * Reads and writes access-control and licence data through the shared data helpers. One query
 * lists the functions a user reaches through group membership. Several count queries return how
 * many employees are still active and have a given column set. A pair of methods stores and reads
 * back the licence string. Every method except the Dapper-based count checks whether the
 * transaction is null and picks the helper overload that runs the statement either on its own or
 * inside that transaction.
 */
using System;
using System.Data;
using System.Data.Common;
using Dapper;
using Calmeria.Cargo;
using Calmeria.DataAccess.Shared;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;

namespace Calmeria.DataAccess
{
    /// <summary>
    /// Data access klasse for tilgang i tilgangskontrollen.
    /// </summary>
    public class TilgangskontrollSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// Static, so every instance shares one trace logger for its entry and exit records.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof (TilgangskontrollSqlDB));

        /// <summary>
        /// Konstruktør. 
        /// </summary>
        public TilgangskontrollSqlDB()
        {
            Log.TraceEntry();
            Log.TraceExit();
        }

        /// <summary>
        /// Henter ut alle funksjonene i tilgangskontrollen som en bruker har tilgang til via gruppemedlemskap.
        /// </summary>
        /// <param name="brukerId">Brukerens brukerid.</param>
        /// <param name="transaction">Transaksjon.</param>
        /// <returns>En liste med id og navn på funksjonene brukeren har tilgang til.</returns>
        /// <exception cref="CouldNotFetchDataException"></exception>
        public IdOgStrengListe ListTilgangForBruker(string brukerId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {brukerId, transaction});

            var retur = new IdOgStrengListe();
            IDataReader reader = null;
            // Returns each function reachable through any group the user belongs to. DISTINCT
            // makes a function granted to two of the user's groups appear once. Both sides of the
            // user id comparison are lowered, so "ABC" and "abc" match the same brukerbrukergruppe
            // rows.
            string sql = "select distinct funksjon.funksjon_nr id, funksjon.navn navn "
                         + "from funksjon, brukergruppefunksjon, brukergruppe "
                         + "where funksjon.funksjon_nr = brukergruppefunksjon.funksjon_nr "
                         +
                         "And brukergruppefunksjon.brukergruppe_nr = brukergruppe.brukergruppe_nr And brukergruppe.brukergruppe_nr in (select brukergruppe_nr from brukerbrukergruppe where lower(bruker_id) = " +
                         DataHelper.GetParameterName("ToLower") + ")";

            IDataHelper helper = DataHelper.GetDataHelperObject();
            try
            {
                // brukerId must not be null. ToLower runs here, and the catch below handles only
                // DbException, so a NullReferenceException would reach the caller unwrapped.
                var parameters = new[] {DataHelper.GetParameter("ToLower", brukerId.ToLower())};

                // The object returned here, not the argument, decides which ExecuteReader overload
                // runs below.
                transaction = DataHelper.GetTransactionObject(transaction);
                reader = transaction == null
                    ? helper.ExecuteReader(CommandType.Text, sql, parameters)
                    : helper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                // Each row becomes one id/name pair in the result. The query has no ORDER BY, so
                // the list follows whatever order the database returns.
                while (reader.Read())
                {
                    var info = new IdOgNavnReader(reader);
                    retur.Add(info.Id, info.Navn);
                }
            }
            catch (DbException e)
            {
                // Only DbException is wrapped, and its message carries the user id. Any other
                // exception passes through unchanged.
                throw new CouldNotFetchDataException(
                    "Feil oppsto under listing av tilgang for bruker med ID=" + brukerId, e);
            }
            finally
            {
                // The reader is still null if ExecuteReader threw. The check keeps the finally
                // block from raising a new exception that would hide the original one.
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit(retur);
            return retur;
        }

        /// <summary>
        /// Hent antall ansatte med valid ansettelsesperiode
        /// </summary>
        /// <param name="transaction">Transaction</param>
        /// <returns>Antall</returns>
        [LogAttribute]
        public int GetNumberOfEmployeeLicenseUsed(ITransactionHelper transaction)
        {
            // The cut-off date comes from the application's TimeProvider, not from the database
            // clock that the other count methods use through CURRENT_TIMESTAMP.
            var today = TimeProvider.CurrentTime.Today();
            // Counts each employee once, even with several qualifying positions. A position
            // qualifies if it is not deleted and has no end date or ends today or later. For
            // example, an end date of today counts and yesterday does not. Employees whose
            // external_employee_id equals the resignedId value are left out.
            var sql = @"SELECT COUNT(DISTINCT e.employee_id) FROM employee_position ep
            JOIN employee e ON e.employee_id = ep.employee_id
            WHERE (ep.position_end_date IS NULL OR ep.position_end_date >= @today) AND ep.deleted = 0
            AND e.external_employee_id <> @resignedId";
            var parameters = new DynamicParameters();
            parameters.Add("today", today);
            parameters.Add("resignedId", -999999L);

            // The transaction goes straight to DapperHelper. Unlike the other methods, there is no
            // null branch here.
            return DapperHelper.ExecuteScalar<int>(sql, parameters, transaction);
        }

        /// <summary>
        /// Henter ut antall ansatte der det er benyttet tilleggsmodulen MINOPPGAVE.
        /// </summary>
        /// <param name="transaction">Transaksjon.</param>
        /// <returns></returns>
        public int GetNumberOfEmployeeWithMinTidInUsed(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {transaction});

            IDataHelper helper = DataHelper.GetDataHelperObject();
            int retur;
            // A row counts when ansatt_oppsettid is above zero and the employee has no end date or
            // one not yet passed. The comparison is against the full CURRENT_TIMESTAMP, not
            // today's date. So an end date stored as midnight today stops counting once the day
            // has begun, unlike the >= @today test in GetNumberOfEmployeeLicenseUsed.
            string sql =
                "select count(*) from ansatt where ansatt_oppsettid > 0 and (ansatt_til_dato is Null or ansatt_til_dato >= CURRENT_TIMESTAMP)";
            if (transaction == null)
            {
                retur = DataHelper.Null2IntMin(helper.ExecuteScalar(CommandType.Text, sql));
            }
            else
            {
                retur = DataHelper.Null2IntMin(helper.ExecuteScalar(transaction, CommandType.Text, sql));
            }

            // An Int32.MinValue result from Null2IntMin is reported as 0, so this case gives
            // callers a zero count instead of a large negative number.
            if (retur == Int32.MinValue)
            {
                retur = 0;
            }

            Log.TraceExit(retur);
            return retur;
        }

        /// <summary>
        /// Henter ut antall ansatte der det er benyttet tilleggsmodulen PROSJEKT.
        /// </summary>
        /// <param name="transaction">Transaksjon.</param>
        /// <returns></returns>
        public int GetNumberOfEmployeeWithProjectInUsed(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {transaction});

            IDataHelper helper = DataHelper.GetDataHelperObject();
            int retur;
            // The same active-employee filter as above, with prosjektoppsett_id above zero as the
            // module criterion.
            string sql =
                "select count(*) from ansatt where prosjektoppsett_id > 0 and (ansatt_til_dato is Null or ansatt_til_dato >= CURRENT_TIMESTAMP)";
            if (transaction == null)
            {
                retur = DataHelper.Null2IntMin(helper.ExecuteScalar(CommandType.Text, sql));
            }
            else
            {
                retur = DataHelper.Null2IntMin(helper.ExecuteScalar(transaction, CommandType.Text, sql));
            }

            if (retur == Int32.MinValue)
            {
                retur = 0;
            }

            Log.TraceExit(retur);
            return retur;
        }

        /// <summary>
        /// Henter ut antall ansatte der det er benyttet tilleggsmodulen PRODUKSJON.
        /// </summary>
        /// <param name="transaction">Transaksjon.</param>
        /// <returns></returns>
        public int GetNumberOfEmployeeWithProductionInUsed(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {transaction});

            IDataHelper helper = DataHelper.GetDataHelperObject();
            int retur;
            // Here the criterion is ansatt_fast_jobb below 3, not a positive flag, so a row with
            // null ansatt_fast_jobb does not satisfy the comparison and is not counted.
            string sql =
                "select count(*)  from ansatt where ansatt_fast_jobb < 3 and (ansatt_til_dato is Null or ansatt_til_dato >= CURRENT_TIMESTAMP)";
            if (transaction == null)
            {
                retur = DataHelper.Null2IntMin(helper.ExecuteScalar(CommandType.Text, sql));
            }
            else
            {
                retur = DataHelper.Null2IntMin(helper.ExecuteScalar(transaction, CommandType.Text, sql));
            }

            if (retur == Int32.MinValue)
            {
                retur = 0;
            }

            Log.TraceExit(retur);
            return retur;
        }

        /// <summary>
        /// Henter ut antall ansatte som bruker kontorregistrering.
        /// </summary>
        /// <param name="transaction">Transaksjon.</param>
        /// <returns>Returnerer antall.</returns>
        public int GetNumberOfEmployeeWithWintidOfficeInUse(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {transaction});

            IDataHelper helper = DataHelper.GetDataHelperObject();
            int retur;
            // Counts active employees with wintidoffice above zero. The Int32.MinValue-to-zero
            // handling below matches the other counters.
            string sql =
                "select count(*) from ansatt where wintidoffice > 0 and (ansatt_til_dato is Null or ansatt_til_dato >= CURRENT_TIMESTAMP)";

            if (transaction == null)
            {
                retur = DataHelper.Null2IntMin(helper.ExecuteScalar(CommandType.Text, sql));
            }
            else
            {
                retur = DataHelper.Null2IntMin(helper.ExecuteScalar(transaction, CommandType.Text, sql));
            }

            if (retur == Int32.MinValue)
            {
                retur = 0;
            }

            Log.TraceExit(retur);
            return retur;
        }

        /// <summary>
        /// Henter ut antall ansatte der det er benyttet tilleggsmodulen mobil registrering.
        /// </summary>
        /// <param name="transaction">Transaksjon.</param>
        /// <returns></returns>
        public int GetNumberOfEmployeeWithMintidMobileInUse(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {transaction});

            IDataHelper helper = DataHelper.GetDataHelperObject();
            int retur;
            // Counts active employees with mintidmobile above zero, using the same end-date test
            // against the database clock.
            string sql =
                "select count(*) from ansatt where mintidmobile > 0 and (ansatt_til_dato is Null or ansatt_til_dato >= CURRENT_TIMESTAMP)";

            if (transaction == null)
            {
                retur = DataHelper.Null2IntMin(helper.ExecuteScalar(CommandType.Text, sql));
            }
            else
            {
                retur = DataHelper.Null2IntMin(helper.ExecuteScalar(transaction, CommandType.Text, sql));
            }

            if (retur == Int32.MinValue)
            {
                retur = 0;
            }

            Log.TraceExit(retur);
            return retur;
        }

        /// <summary>
        /// Henter lisensstreng fra Licence tabellen
        /// </summary>
        /// <param name="transaction">Transaksjon.</param>
        /// <returns>Lisensstreng</returns>
        public string GetLicenceString(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {transaction});

            IDataHelper helper = DataHelper.GetDataHelperObject();
            string retur;
            // Reads the single scalar from Licence. SaveLicence clears the table before inserting,
            // so the table normally holds the one row it wrote.
            string sql = "SELECT LicenceString FROM Licence";

            if (transaction == null)
            {
                retur = DataHelper.Null2EmptyString(helper.ExecuteScalar(CommandType.Text, sql));
            }
            else
            {
                retur = DataHelper.Null2EmptyString(helper.ExecuteScalar(transaction, CommandType.Text, sql));
            }

            // Guards the result after Null2EmptyString so the method returns String.Empty rather
            // than null.
            if (retur == null)
            {
                retur = String.Empty;
            }

            Log.TraceExit(retur);
            return retur;
        }

        /// <summary>
        /// Lagrer lisensstrengen i databasen.
        /// </summary>
        /// <param name="licenceString">KryptentLisensstreng.</param>
        /// <param name="userId">Bruken lasting lisensstrengen inn.</param>
        /// <param name="transaction">Hvis transaksjon skal brukes, ellers null.</param>
        public void SaveLicence(string licenceString, string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {licenceString, userId, transaction});

            IDataHelper helper = DataHelper.GetDataHelperObject();

            // LastUpdated is taken from the local machine clock via DateTime.Now and formatted by
            // DateTime2dbDateTimeFormat. The licence and user strings go through EmptyString2Null
            // before binding.
            IDataParameter[] parameters =
                new[]
                {
                    DataHelper.GetParameter("Now", DataHelper.DateTime2dbDateTimeFormat(DateTime.Now)),
                    DataHelper.GetParameter("licenceString", DataHelper.EmptyString2Null(licenceString)),
                    DataHelper.GetParameter("userId", DataHelper.EmptyString2Null(userId))
                };

            // The BEGIN ... END block sends the delete and the insert as one command in a single
            // ExecuteNonQuery call. After success, the table holds only the newly inserted row. If
            // the insert fails inside a caller's transaction, rolling that transaction back also
            // restores the deleted row.
            string sql = "BEGIN delete from Licence; " +
                         "INSERT INTO Licence (LastUpdated, LicenceString, LastUpdatedBy) VALUES (" +
                         DataHelper.GetParameterName("Now") + "," +
                         DataHelper.GetParameterName("licenceString") + "," +
                         DataHelper.GetParameterName("userId") + "); END;";


            if (transaction == null)
            {
                helper.ExecuteNonQuery(CommandType.Text, sql, parameters);
            }
            else
            {
                helper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
            }
            Log.TraceExit();
        }
    }
}
