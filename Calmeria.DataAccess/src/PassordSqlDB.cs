/*
 * Reads and writes password data: setup rules from PassordOppsett, per-person rows in PassordInfo
 * keyed either by employee number (ansatt_nr) or by user id (bruker_id), and the stored password
 * itself in the employee or bruker table. Each method gets a data helper from DataHelper and
 * builds SQL text whose placeholders come from GetParameterName, with values bound by GetParameter
 * under the same names. It then runs the statement either alone or inside the caller's
 * ITransactionHelper. Reads map the current reader row through PasswordRulesReader or
 * PassordInfoReader into cargo objects, and writes check the affected row count. LagrePassordInfo
 * routes a cargo by BrukerTypeEnum and IsNew to one of four private insert or update methods.
 * Apart from the static trace log, the class keeps no fields of its own, so calls share no state
 * and need no fixed order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Microsoft.Data.SqlClient;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Sikkerhet;
using Calmeria.Resources;

namespace Calmeria.DataAccess
{
    /// <summary>
    /// This class does data access for password rules and the PassordInfo rows kept per employee
    /// (ansatt_nr) or per user (bruker_id). Every method takes an optional transaction: null runs
    /// alone, and non-null joins the caller's transaction.
    /// </summary>
    public class PassordSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// One logger is shared by all instances. Methods log their arguments on entry, and on many
        /// success paths they also log the result or a plain exit. Password arguments are replaced
        /// by "***" before they reach it.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(PassordSqlDB));

        /// <summary>
        /// The constructor only traces. No connection or helper is created here; each method
        /// fetches its own data helper when it runs.
        /// </summary>
        public PassordSqlDB()
        {
            Log.TraceEntry();
            Log.TraceExit();
        }

        /// <summary>
        /// Returns the rules for one setup id, built from the first matching row. No row gives
        /// DataNotFoundException. A failure while building parameters or running the query gives
        /// SystemException, and anything thrown later, such as by the reader wrapper, passes
        /// through unchanged.
        /// </summary>
        public PasswordRulesCargo HentPassordOppsett(int oppsettId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oppsettId, transaction });

            PasswordRulesCargo rules = null;
            IDataParameter[] parameters;
            IDataReader reader = null;
            // The helper is fetched before either try block, so an exception from
            // GetDataHelperObject reaches the caller as it is, not wrapped in SystemException.
            IDataHelper datHelper = DataHelper.GetDataHelperObject();

            // The placeholder for the id comes from GetParameterName("oppsettId"). It must carry
            // the same name as the GetParameter entry below, or the statement will have an unbound
            // parameter.
            string querstr = "SELECT " +
                             "OppsettId," +
                             "Navn," +
                             "MinLengde," +
                             "MaksForsok," +
                             "IkkeSkandinaviskeTegn," +
                             "StoreBokstaver," +
                             "SmaaBokstaver," +
                             "Siffer," +
                             "KontrolTegn," +
                             "MaxFravaerendeReglerForInnhold," +
                             "AntallDagersGyldighet," +
                             "AntallDagerSperretForBytte," +
                             "Varsling," +
                             "RegelTekst," +
                             "SistEndret," +
                             "SistEndretAv" +
                             " FROM PassordOppsett" +
                             " WHERE OppsettID = " + DataHelper.GetParameterName("oppsettId");

            // The outer try exists only for its finally, which closes the reader whether the
            // method returns or throws. The inner try limits the SystemException wrapping to the
            // query itself.
            try
            {
                // This covers only parameter creation and execution. The not-found check and the
                // mapping below sit outside it, so their exceptions are not wrapped.
                try
                {
                    // The array holds one parameter, the setup id, which fills the single
                    // placeholder in the WHERE clause.
                    parameters = new[]
                    {
                        DataHelper.GetParameter("oppsettId", oppsettId)
                    };
                    // A null transaction runs the query on the helper's own connection. Otherwise
                    // the query joins the caller's transaction and so sees its uncommitted
                    // changes.
                    reader = transaction == null
                                 ? datHelper.ExecuteReader(CommandType.Text, querstr, parameters)
                                 : datHelper.ExecuteReader(transaction, CommandType.Text, querstr, parameters);
                }
                catch (DbException dataAccessException)
                {
                    // The id and the error text are joined without a separator, so the message
                    // reads "ID=5Feilmelding:".
                    throw new SupportLibrary.Exceptions.SystemException(
                        "Feil oppsto under henting av passordoppsett med ID=" + oppsettId + "Feilmelding:" +
                        dataAccessException.Message, dataAccessException);
                }
                catch (Exception ex)
                {
                    // The DbException catch has to come before this one, because C# rejects a
                    // general catch placed ahead of a more specific one. Here the message has no
                    // driver text, but the cause is still kept as the inner exception.
                    throw new SupportLibrary.Exceptions.SystemException(
                        "Feil oppsto under henting av passordoppsett med ID=" + oppsettId, ex);
                }

                // A missing setup row is reported as DataNotFoundException, not as a null result.
                // The reader is closed here and again in the finally block; the second Close on a
                // closed reader is harmless.
                if (!reader.Read())
                {
                    var dataException =
                        new DataNotFoundException(
                            "Angitt passordoppsett finnes ikke i databasen. Henting feilet. oppsettId = " + oppsettId);
                    if (reader != null)
                    {
                        reader.Close();
                    }
                    // This throw is outside the inner try, so neither catch above sees it. Callers
                    // get DataNotFoundException itself, not a SystemException.
                    throw dataException;
                }

                // The wrapper reads from the row that Read() has just advanced to. Only this first
                // row is used, and any further matching rows are left unread.
                var rulesReader = new PasswordRulesReader(reader);
                // Values are passed by position, sixteen in all. Their order must match the cargo
                // constructor's parameter order, because the compiler cannot catch two swapped
                // arguments of the same type.
                rules = new PasswordRulesCargo(
                    rulesReader.OppsettId,
                    rulesReader.Name,
                    rulesReader.MinimumPasswordLength,
                    rulesReader.UnsuccessfullAttemptsLimit,
                    rulesReader.BlockScandinavianLetters,
                    rulesReader.OneCapitalLetter,
                    rulesReader.OneSmallLetter,
                    rulesReader.OneNumber,
                    rulesReader.SpecialCharacters,
                    rulesReader.OmitRequirements,
                    rulesReader.DaysToChangePassword,
                    rulesReader.DaysNotToChangePasswordSinceLastChange,
                    rulesReader.DaysAlertToChangePassword,
                    rulesReader.HelpText,
                    rulesReader.LastChanged,
                    rulesReader.LastChangedBy);
            }
            finally
            {
                // This runs on success and on every exception after the query ran. If
                // ExecuteReader itself threw, reader is still null and nothing is closed.
                if (reader != null)
                {
                    reader.Close();
                }
            }

            // rules cannot be null here. Control reaches this line only after the constructor call
            // above assigned it; every other path leaves by an exception.
            Log.TraceExit(rules);
            return rules;
        }

        /// <summary>
        /// Returns the first PassordInfo row for one employee number. It follows the same pattern
        /// as HentPassordOppsett: query failures are wrapped in SystemException, a missing row
        /// gives an unwrapped DataNotFoundException, and the reader is closed in finally.
        /// </summary>
        public PassordInfoCargo HentAnsattPassordInfo(int employeeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { employeeId, transaction });

            PassordInfoCargo passwordInfo = null;
            IDataParameter[] parameters;
            IDataReader reader = null;

            // The helper is fetched outside the try blocks, so a failure to get it is not wrapped
            // in SystemException.
            IDataHelper datHelper = DataHelper.GetDataHelperObject();
            // SELECT * leaves the column mapping to PassordInfoReader, so a schema change affects
            // this result without any change here.
            string querstr = "SELECT * " +
                             " FROM PassordInfo" +
                             " WHERE ansatt_nr = " + DataHelper.GetParameterName("employeeId");

            try
            {
                try
                {
                    parameters = new[]
                    {
                        DataHelper.GetParameter("employeeId", employeeId)
                    };
                    // This if/else does the same as the conditional expression in
                    // HentPassordOppsett. A null transaction runs on the helper's own connection,
                    // and otherwise the query joins the caller's transaction.
                    if (transaction == null)
                    {
                        reader = datHelper.ExecuteReader(CommandType.Text, querstr, parameters);
                    }
                    else
                    {
                        reader = datHelper.ExecuteReader(transaction, CommandType.Text, querstr, parameters);
                    }
                }
                catch (DbException dataAccessException)
                {
                    // The driver's message is copied into the text, and the DbException is also
                    // kept as the inner exception, so both the message and the stack trace
                    // survive.
                    throw new SupportLibrary.Exceptions.SystemException(
                        "Feil oppsto under henting av passordinfo for ansatt med ID=" + employeeId + "Feilmelding:" +
                        dataAccessException.Message, dataAccessException);
                }
                catch (Exception ex)
                {
                    // This catch takes every non-database failure from the inner try, such as one
                    // from GetParameter, and keeps it as the inner exception.
                    throw new SupportLibrary.Exceptions.SystemException(
                        "Feil oppsto under henting av passordinfo for ansatt med ID=" + employeeId, ex);
                }

                // The employee is expected to have exactly one row. Only the first row is read,
                // and any further rows are ignored.
                if (!reader.Read())
                {
                    // The message is built before the reader is closed. The throw below sits
                    // outside the inner try, so the caller sees DataNotFoundException directly.
                    var dataException =
                        new DataNotFoundException("Fant ikke passordinfo for ansatt med ID=" + employeeId);
                    if (reader != null)
                    {
                        reader.Close();
                    }
                    throw dataException;
                }

                // PassordInfoReader reads from the current row, which Read() has just made
                // available.
                var passInfoReader = new PassordInfoReader(reader);
                // These eleven arguments are passed by position. HentBrukerPassordInfo and
                // ListRestrictedPassordInfoCargoes pass the same list in the same order, so a
                // change to the cargo constructor must be carried into all three.
                passwordInfo = new PassordInfoCargo(
                    passInfoReader.AnsattNr,
                    passInfoReader.BrukerId,
                    passInfoReader.PassordOppsettId,
                    passInfoReader.SistEndret,
                    passInfoReader.AntallFeilForsok,
                    passInfoReader.MaaByttes,
                    passInfoReader.Sperret,
                    passInfoReader.ForrigePassord1,
                    passInfoReader.ForrigePassord2,
                    passInfoReader.ForrigePassord3,
                    passInfoReader.ForrigePassord4);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            // passwordInfo is always assigned when control gets here, because every path that
            // leaves it null ends in an exception.
            Log.TraceExit(passwordInfo);
            return passwordInfo;
        }

        /// <summary>
        /// Returns the first PassordInfo row whose bruker_id equals brukerId, ignoring case. Errors
        /// are handled as in HentAnsattPassordInfo: query failures are wrapped in SystemException,
        /// and a missing row gives DataNotFoundException.
        /// </summary>
        public PassordInfoCargo HentBrukerPassordInfo(string brukerId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { brukerId, transaction });

            // This starts as null and is assigned only after a row has been read. Every other path
            // ends in an exception.
            PassordInfoCargo passwordInfo = null;
            IDataParameter[] parameters;
            IDataReader reader = null;

            IDataHelper datHelper = DataHelper.GetDataHelperObject();
            // The lookup ignores case on both sides: the column is lowered in SQL and the argument
            // is lowered in C#. A null brukerId throws NullReferenceException at the ToLower call,
            // and the broad catch below wraps it as a SystemException.
            string querstr = "SELECT * " +
                             " FROM PassordInfo" +
                             " WHERE lower(bruker_id) = " + DataHelper.GetParameterName("ToLower");

            // As in the other readers, the outer try only pairs with the finally that closes the
            // reader.
            try
            {
                try
                {
                    // The parameter is named "ToLower", and that name appears in GetParameterName
                    // above too. string.ToLower() with no argument uses the current culture, so
                    // the lowered value can depend on the thread's culture settings.
                    parameters = new[]
                    {
                        DataHelper.GetParameter("ToLower", brukerId.ToLower())
                    };
                    if (transaction == null)
                    {
                        reader = datHelper.ExecuteReader(CommandType.Text, querstr, parameters);
                    }
                    else
                    {
                        reader = datHelper.ExecuteReader(transaction, CommandType.Text, querstr, parameters);
                    }
                }
                catch (DbException dataAccessException)
                {
                    throw new SupportLibrary.Exceptions.SystemException(
                        "Feil oppsto under henting av passordinfo for bruker med ID=" + brukerId + "Feilmelding:" +
                        dataAccessException.Message, dataAccessException);
                }
                catch (Exception ex)
                {
                    // Besides driver setup failures, this also catches the NullReferenceException
                    // from a null brukerId and wraps it in SystemException, keeping it as the
                    // inner exception.
                    throw new SupportLibrary.Exceptions.SystemException(
                        "Feil oppsto under henting av passordinfo for bruker med ID=" + brukerId, ex);
                }

                // Because the match ignores case, ids that differ only in letter case all match.
                // Only the first row is used, and without ORDER BY it is not fixed which row comes
                // first.
                if (!reader.Read())
                {
                    // The message shows brukerId as the caller passed it, not the lowered form
                    // used in the query.
                    var dataException = new DataNotFoundException("Fant ikke passordinfo for bruker med ID=" + brukerId);
                    if (reader != null)
                    {
                        reader.Close();
                    }
                    throw dataException;
                }

                // The mapping is the same as in HentAnsattPassordInfo: the wrapper reads the
                // current row into the eleven cargo fields.
                var passInfoReader = new PassordInfoReader(reader);
                passwordInfo = new PassordInfoCargo(
                    passInfoReader.AnsattNr,
                    passInfoReader.BrukerId,
                    passInfoReader.PassordOppsettId,
                    passInfoReader.SistEndret,
                    passInfoReader.AntallFeilForsok,
                    passInfoReader.MaaByttes,
                    passInfoReader.Sperret,
                    passInfoReader.ForrigePassord1,
                    passInfoReader.ForrigePassord2,
                    passInfoReader.ForrigePassord3,
                    passInfoReader.ForrigePassord4);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            // Nothing is logged on the not-found or error paths. Only a successful read reaches
            // this exit trace.
            Log.TraceExit(passwordInfo);
            return passwordInfo;
        }

        /// <summary>
        /// This method does no tracing of its own; the private method it picks logs the call. A
        /// null cargo throws NullReferenceException at the IsNew check in either case branch.
        /// </summary>
        public void LagrePassordInfo(PassordInfoCargo cargo, BrukerTypeEnum brukerType, ITransactionHelper transaction)
        {
            // Bruker goes to the bruker_id-keyed methods and Ansatt to the ansatt_nr-keyed ones.
            // cargo.IsNew picks between insert and update. Any other enum value falls through and
            // does nothing, without an error.
            switch (brukerType)
            {
                // User rows are keyed by bruker_id. The insert stores the id lowered, and the
                // update matches it as given.
                case BrukerTypeEnum.Bruker:
                    if (cargo.IsNew)
                        LagreNyBrukerPassordInfo(cargo, transaction);
                    else
                        RedigerBrukerPassordInfo(cargo, transaction);
                    break;
                // Employee rows are keyed by ansatt_nr. Only this update branch also rewrites
                // PassordOppsettId.
                case BrukerTypeEnum.Ansatt:
                    if (cargo.IsNew)
                        LagreNyAnsattPassordInfo(cargo, transaction);
                    else
                        RedigerAnsattPassordInfo(cargo, transaction);
                    break;
            }
        }

        /// <summary>
        /// Deletes every PassordInfo row for the employee number. Only a DbException is turned into
        /// CouldNotDeleteDataException; any other exception passes through unchanged.
        /// </summary>
        public void SlettAnsattPassordInfo(int employeeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { employeeId, transaction });

            string queryString =
                "DELETE FROM PassordInfo" +
                " WHERE ansatt_nr = " + DataHelper.GetParameterName("employeeId");

            try
            {
                // Here the helper is fetched inside the try, but the catch takes only DbException,
                // so a failure that is not a database error still passes through unchanged.
                var dataHelper = DataHelper.GetDataHelperObject();
                // IntMin2inull maps the int sentinel minimum to a null parameter. In SQL "= NULL"
                // matches no row, so such a call deletes nothing and throws nothing.
                var parameter = DataHelper.GetParameter("employeeId", DataHelper.IntMin2inull(employeeId));
                // The array holds the one employee-number parameter for the WHERE clause.
                var paramArray = new[]
                {
                    parameter
                };
                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, queryString, paramArray);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, queryString, paramArray);
                }
            }
            catch (DbException e)
            {
                // The DbException is kept as the inner exception, while SlettBrukerPassordInfo
                // keeps only its message text.
                throw new CouldNotDeleteDataException("Slette passordinfo feilet. ansattNr (employee id)=" + employeeId,
                                                      e);
            }

            // Reaching this line means the statement ran. It may have removed any number of rows,
            // including none.
            Log.TraceExit();
        }

        /// <summary>
        /// Runs one UPDATE for all employees in the list, clearing their password history and
        /// setting Sperret. Any failure, the empty-list check included, is logged and then rethrown
        /// unchanged.
        /// </summary>
        public void DeleteEmployeePasswordInfoAndSetAccessDisabled(List<int> employeeIdList, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { employeeIdList, transaction });

            // {0} is filled by string formatting, not by a parameter, so the WHERE clause is built
            // from the expanded list of ids. The row keeps its existing columns: it clears all
            // four history slots and sets Sperret, and it does not delete the row despite the
            // method name.
            const string queryString = @"
                UPDATE PassordInfo SET
                    ForrigePassord1 = NULL, ForrigePassord2 = NULL, ForrigePassord3 = NULL, ForrigePassord4 = NULL, Sperret = 1
	            WHERE ({0})";

            try
            {
                // An empty or null list is rejected before any SQL is built, because an empty IN
                // list would give invalid SQL. The throw sits inside the try, so the catch below
                // logs it and then rethrows it unchanged.
                if (employeeIdList == null || employeeIdList.Count == 0)
                {
                    throw new WinTidApplicationException(WinTid.Wintid_Export_InvalidFormat);
                }

                // The helper is fetched only after the list check, so an empty list costs no
                // helper.
                var dataHelper = DataHelper.GetDataHelperObject();
                
                // This seed has its own {0}, which ExpandInClause fills from the ids. The result
                // then becomes the {0} of queryString.
                const string inSeed = "ansatt_nr IN ({0})";
                // The employee ids go into the SQL text itself, not into bound parameters, so the
                // statement is run below without a parameter array.
                string commaSeperatedList = SQLHelper.ExpandInClause(inSeed, employeeIdList);
                
                // queryString has no other braces, so string.Format replaces only its single {0}.
                // The outer parentheses keep whatever ExpandInClause returns grouped as one
                // condition.
                var finalQueryString = string.Format(queryString, commaSeperatedList);

                // The row count is not read. Ids with no PassordInfo row are passed over without
                // an error.
                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, finalQueryString);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, finalQueryString);
                }
            }
            catch (Exception ex)
            {
                // List<int>.ToString() prints the type name, not the ids, so this log line does
                // not show which employees were affected.
                Log.TraceCatch("Failed reseting password info and setting deletion status for employeeidlist " + (employeeIdList == null ? null : employeeIdList.ToString()), ex);
                // A bare throw rethrows the same exception with its original stack trace, so the
                // caller sees exactly what failed.
                throw;
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Deletes the user's PassordInfo rows, comparing bruker_id exactly as given, not lowered
        /// as HentBrukerPassordInfo does. An empty brukerId becomes a null parameter, which matches
        /// no row, and so ends in CouldNotDeleteDataException below.
        /// </summary>
        public void SlettBrukerPassordInfo(string brukerId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { brukerId, transaction });

            string queryString =
                "DELETE FROM PassordInfo" +
                " WHERE bruker_id = " + DataHelper.GetParameterName("brukerId");

            // Both branches assign this, and the catch always throws. So C# sees it as definitely
            // assigned at the zero check.
            int nRowsUpdated;
            try
            {
                var dataHelper = DataHelper.GetDataHelperObject();
                // EmptyString2Null turns "" into a null parameter. Example: brukerId "" gives
                // "bruker_id = NULL", which deletes 0 rows, so the method throws.
                var paramArray = new[]
                                     {
                                         DataHelper.GetParameter("brukerId", DataHelper.EmptyString2Null(brukerId))
                                     };
                if (transaction == null)
                {
                    nRowsUpdated = dataHelper.ExecuteNonQuery(CommandType.Text, queryString, paramArray);
                }
                else
                {
                    nRowsUpdated = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, queryString, paramArray);
                }
            }
            catch (DbException e)
            {
                // Only the message text of the DbException is copied. It is not attached as the
                // inner exception, so its stack trace is lost.
                throw new CouldNotDeleteDataException("Slette passordinfo feilet. brukerID=" + brukerId +
                                                      " Feilmelding:" + e.Message);
            }

            // Deleting no rows is treated as a failure, so a delete for an unknown user throws.
            // SlettAnsattPassordInfo does not check the row count, so deleting an employee who has
            // no row passes quietly.
            if (nRowsUpdated == 0)
            {
                // This is a second CouldNotDeleteDataException with no driver text, which lets a
                // caller tell apart "nothing to delete" from a database error only by the message.
                throw new CouldNotDeleteDataException("Slette passordinfo feilet. brukerID=" + brukerId);
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Writes nyttPassord into employee.password exactly as passed; whatever form the caller
        /// hands in is what gets stored. The employee number is a long here, while the PassordInfo
        /// methods take an int.
        /// </summary>
        public void EndrePassordByEmployee(long ansattNr, string nyttPassord, ITransactionHelper transaction)
        {
            // The new password is replaced by "***" in the trace so it is not written to logs.
            Log.TraceEntry(new object[] { ansattNr, "***", transaction });

            int nRowsUpdated;
            // Ny not allow to change password on the privileged super user
            string queryString = "UPDATE employee SET " +
                                 "password = " + DataHelper.GetParameterName("nyttPassord") +
                                 " WHERE employee_id = " + DataHelper.GetParameterName("ansattNr") +
                                 " AND employee_id <> -999";
            try
            {
                var dataHelper = DataHelper.GetDataHelperObject();
                // The two values are bound by name, so their order in the array does not have to
                // follow their order in the SQL.
                var parameters = new[]
                                     {
                                         DataHelper.GetParameter("nyttPassord", nyttPassord),
                                         DataHelper.GetParameter("ansattNr", ansattNr)
                                     };
                // A zero count from either branch is handled after the try, outside the
                // DbException catch.
                nRowsUpdated = transaction == null
                                   ? dataHelper.ExecuteNonQuery(CommandType.Text, queryString, parameters)
                                   : dataHelper.ExecuteNonQuery(transaction, CommandType.Text, queryString, parameters);
            }
            catch (DbException e)
            {
                // The DbException is kept as the inner exception. The message names the employee
                // number but not the password.
                throw new ChangePasswordFailedException("Feil oppsto ved endring av passord. ansattNr = " + ansattNr, e);
            }

            // A count of zero means no employee matched, or the excluded account was targeted.
            // Both cases are reported as a failed change.
            if (nRowsUpdated <= 0)
            {
                throw new ChangePasswordFailedException("Feil oppsto ved endring av passord. Passord ble ikke endret");
            }
        }

        /// <summary>
        /// Writes nyttPassord, as passed, into bruker.dummy_1 for the row whose bruker_id equals
        /// brukerId exactly, without lowering it. If no row matches, it throws
        /// ChangePasswordFailedException.
        /// </summary>
        public void EndrePassordByUserId(string brukerId, string nyttPassord, ITransactionHelper transaction)
        {
            // The password is masked as "***" so it never reaches the trace log. The transaction
            // is not passed to the trace here, unlike the employee variant.
            Log.TraceEntry(new object[] { brukerId, "***" });

            // This is set by whichever branch runs. It is read only after the try, because the
            // catch always throws.
            int nRowsUpdated;
            // The user's password is stored in the column dummy_1 of the bruker table, not in a
            // column named for passwords.
            string queryString = "UPDATE bruker SET " +
                                 "dummy_1 = " + DataHelper.GetParameterName("nyttPassord") +
                                 " WHERE bruker_id = " + DataHelper.GetParameterName("brukerId");
            try
            {
                // The helper is fetched inside the try, but only a DbException is converted, so
                // other failures pass through as they are.
                var dataHelper = DataHelper.GetDataHelperObject();
                var parameters = new[]
                                     {
                                         DataHelper.GetParameter("nyttPassord", nyttPassord),
                                         DataHelper.GetParameter("brukerId", brukerId)
                                     };
                // A null transaction runs the update alone. Otherwise it joins the caller's
                // transaction, so it is committed or rolled back with the caller's other changes.
                if (transaction == null)
                {
                    nRowsUpdated = dataHelper.ExecuteNonQuery(CommandType.Text, queryString, parameters);
                }
                else
                {
                    nRowsUpdated = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, queryString, parameters);
                }
            }
            catch (DbException e)
            {
                // Only e.Message is carried over, not the DbException itself, so the original
                // stack trace is not kept.
                throw new ChangePasswordFailedException("Feil oppsto ved endring av passord. brukerId = " + brukerId +
                                                        ". Feilmelding:" + e.Message);
            }

            if (nRowsUpdated <= 0)
            {
                throw new ChangePasswordFailedException("Feil oppsto ved endring av passord. Passord ble ikke endret");
            }
        }

        /// <summary>
        /// Pushes a new value onto the four-slot password history of one employee's PassordInfo
        /// row. There is no bruker_id variant here, so user rows are not shifted by this method.
        /// </summary>
        public void OppdaterPassordHistorikk(int employeeId, string passord, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { employeeId, "***", transaction });

            int nRowsUpdated;
            // The history shifts one slot per call: slot 4 takes slot 3, 3 takes 2, 2 takes 1, and
            // slot 1 takes the new value. SQL evaluates every right-hand side against the row as
            // it was before the update, so the assignment order here does not matter and the old
            // slot 4 is dropped. Example: history A,B,C,D with new value N becomes N,A,B,C.
            string queryString = "UPDATE passordinfo SET " +
                                       "ForrigePassord4 = ForrigePassord3, " +
                                       "ForrigePassord3 = ForrigePassord2, " +
                                       "ForrigePassord2 = ForrigePassord1, " +
                                       "ForrigePassord1 = " + DataHelper.GetParameterName("passord") +
                                       " WHERE ansatt_nr = " + DataHelper.GetParameterName("employeeId") + " ";
            try
            {
                // The helper is fetched inside the try, yet only a DbException from the statement
                // is caught below.
                var dataHelper = DataHelper.GetDataHelperObject();
                var parameters = new[]
                                     {
                                         DataHelper.GetParameter("passord", passord),
                                         DataHelper.GetParameter("employeeId", employeeId)
                                     };
                // The passord and employeeId parameters fill ForrigePassord1 and the WHERE clause.
                // The other three slots take their values from the row itself.
                nRowsUpdated = transaction == null
                                   ? dataHelper.ExecuteNonQuery(CommandType.Text, queryString, parameters)
                                   : dataHelper.ExecuteNonQuery(transaction, CommandType.Text, queryString, parameters);
            }
            catch (DbException e)
            {
                // This is the same exception type as a failed password change, so callers see a
                // failed history shift as a failed change. The DbException is kept as the inner
                // exception.
                throw new ChangePasswordFailedException("Feil oppsto ved endring av passord. ansattnr = " + employeeId,
                                                        e);
            }

            // No employee row in passordinfo means there is no history to shift. This is reported
            // as a failed password change, so the caller must have created the row first.
            if (nRowsUpdated <= 0)
            {
                throw new ChangePasswordFailedException("Feil oppsto ved endring av passord. Passord ble ikke endret");
            }
        }

        /// <summary>
        /// Inserts a new employee row that has only the first history slot. ForrigePassord2 to 4
        /// and bruker_id are left out of the column list, so they take whatever the table gives
        /// columns not named in an insert.
        /// </summary>
        private void LagreNyAnsattPassordInfo(PassordInfoCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { cargo, transaction });

            IDataParameter[] parameters;
            int nRowsUpdated;
            // The placeholder names, from EmployeeId to ForrigePassord1, must each match one
            // GetParameter entry in the array below; their order there does not matter.
            string queryString = "insert into passordInfo " +
                                       "(ansatt_nr, " +
                                       "PassordOppsettId, SistEndretPassord, " +
                                       "AntallFeilForsok, PassordMaaByttes, " +
                                       "Sperret, ForrigePassord1) Values (" +
                                       DataHelper.GetParameterName("EmployeeId") + "," +
                                       DataHelper.GetParameterName("PassordOppsettId") + "," +
                                       DataHelper.GetParameterName("SistEndret") + "," +
                                       DataHelper.GetParameterName("AntallFeilForsok") + "," +
                                       DataHelper.GetParameterName("MaaByttes") + "," +
                                       DataHelper.GetParameterName("Sperret") + "," +
                                       DataHelper.GetParameterName("ForrigePassord1") +
                                       ")";
            try
            {
                var dataHelper = DataHelper.GetDataHelperObject();
                // Each value is converted before binding. EmployeeId goes through
                // DecimalMin2dcnull, while RedigerAnsattPassordInfo binds it raw. The int fields
                // go through IntMin2inull, the flags become integers through Bool2Int, and an
                // empty ForrigePassord1 becomes null.
                parameters = new[]
                                 {
                                     DataHelper.GetParameter("EmployeeId", DataHelper.DecimalMin2dcnull(cargo.EmployeeId)),
                                     DataHelper.GetParameter("PassordOppsettId",
                                                             DataHelper.IntMin2inull(cargo.PassordOppsettId)),
                                     DataHelper.GetParameter("SistEndret",
                                                             DataHelper.DateTime2dbDateTimeFormat(cargo.SistEndret)),
                                     DataHelper.GetParameter("AntallFeilForsok",
                                                             DataHelper.IntMin2inull(cargo.AntallFeilForsok)),
                                     DataHelper.GetParameter("MaaByttes", DataHelper.Bool2Int(cargo.MaaByttes)),
                                     DataHelper.GetParameter("Sperret", DataHelper.Bool2Int(cargo.Sperret)),
                                     DataHelper.GetParameter("ForrigePassord1",
                                                             DataHelper.EmptyString2Null(cargo.ForrigePassord1))
                                 };
                if (transaction == null)
                {
                    nRowsUpdated = dataHelper.ExecuteNonQuery(CommandType.Text, queryString, parameters);
                }
                else
                {
                    nRowsUpdated = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, queryString, parameters);
                }
            }
            catch (DbException e)
            {
                // The original DbException is not passed as the inner exception, so only its
                // message text survives in the new exception.
                throw new CouldNotSaveDataException("Lagre passordinfo feilet. OppsettId=" + cargo.PassordOppsettId +
                                                    " ansattNr=" + cargo.EmployeeId +
                                                    " Feilmelding:" + e.Message);
            }

            // An insert that reports zero rows is treated as a failed save, even though no
            // database exception was raised.
            if (nRowsUpdated == 0)
            {
                // This separate message has no driver text, so it marks a zero-row insert rather
                // than a database error.
                throw new CouldNotSaveDataException("Oppdatere ingen rader i passordinfo. OppsettId=" + cargo.PassordOppsettId +
                                                    " ansattNr=" + cargo.EmployeeId);
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Inserts a new user row, storing the user id lowered, which fits the lowered comparison
        /// in HentBrukerPassordInfo. A null BrukerId throws NullReferenceException at ToLower; that
        /// is not a DbException, so it passes through without becoming CouldNotSaveDataException.
        /// </summary>
        private void LagreNyBrukerPassordInfo(PassordInfoCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { cargo, transaction });

            IDataParameter[] parameters;
            int nRowsUpdated;
            // The placeholder names, such as "0", "SistEndret1" and "ForrigePassord2" for column
            // ForrigePassord1, differ from the column names. Each only has to match its own
            // GetParameter entry in the array below.
            string queryString = "insert into passordInfo " +
                                       "(bruker_id, " +
                                       "PassordOppsettId, SistEndretPassord, " +
                                       "AntallFeilForsok, PassordMaaByttes, " +
                                       "Sperret, ForrigePassord1) Values (" +
                                       DataHelper.GetParameterName("0") + "," +
                                       DataHelper.GetParameterName("PassordOppsettId1") + "," +
                                       DataHelper.GetParameterName("SistEndret1") + "," +
                                       DataHelper.GetParameterName("AntallFeilForsok1") + "," +
                                       DataHelper.GetParameterName("MaaByttes1") + "," +
                                       DataHelper.GetParameterName("Sperret1") + "," +
                                       DataHelper.GetParameterName("ForrigePassord2") + ")";
            try
            {
                var dataHelper = DataHelper.GetDataHelperObject();
                // An id that is empty after lowering becomes a null parameter through
                // EmptyString2Null, so the row is inserted with a null bruker_id.
                parameters = new[]
                                 {
                                     DataHelper.GetParameter("0", DataHelper.EmptyString2Null(cargo.BrukerId.ToLower())),
                                     DataHelper.GetParameter("PassordOppsettId1", DataHelper.IntMin2inull(cargo.PassordOppsettId)),
                                     DataHelper.GetParameter("SistEndret1", DataHelper.DateTime2dbDateTimeFormat(cargo.SistEndret)),
                                     DataHelper.GetParameter("AntallFeilForsok1", DataHelper.IntMin2inull(cargo.AntallFeilForsok)),
                                     DataHelper.GetParameter("MaaByttes1", DataHelper.Bool2Int(cargo.MaaByttes)),
                                     DataHelper.GetParameter("Sperret1", DataHelper.Bool2Int(cargo.Sperret)),
                                     DataHelper.GetParameter("ForrigePassord2", DataHelper.EmptyString2Null(cargo.ForrigePassord1))
                                 };
                if (transaction == null)
                {
                    nRowsUpdated = dataHelper.ExecuteNonQuery(CommandType.Text, queryString, parameters);
                }
                else
                {
                    nRowsUpdated = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, queryString, parameters);
                }
            }
            catch (DbException e)
            {
                // Only the driver message is carried over. The DbException is not attached as the
                // inner exception.
                throw new CouldNotSaveDataException("Lagre passordinfo feilet. OppsettId=" + cargo.PassordOppsettId +
                                                    " brukerID=" + cargo.BrukerId +
                                                    " Feilmelding:" + e.Message);
            }

            if (nRowsUpdated == 0)
            {
                throw new CouldNotSaveDataException("Oppdatere ingen rader i passordinfo. OppsettId=" + cargo.PassordOppsettId +
                                                    " brukerID=" + cargo.BrukerId);
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Overwrites every PassordInfo field for one employee number from the cargo, including the
        /// setup id and all four history slots. If no row has that number, it throws
        /// CouldNotSaveDataException.
        /// </summary>
        private void RedigerAnsattPassordInfo(PassordInfoCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { cargo, transaction });

            IDataParameter[] parameters;
            int nRowsUpdated;
            // Unlike the history shift, this writes all four history slots straight from the
            // cargo, so the caller must already have arranged the slots in the order it wants
            // stored. The parameter names are offset by one from the columns (slot 1 takes
            // ForrigePassord2 and so on); each name only has to match its own GetParameter entry
            // below.
            string queryString = "update passordInfo set " +
                                       "PassordOppsettId = " + DataHelper.GetParameterName("PassordOppsettId1") + ", " +
                                       "SistEndretPassord = " + DataHelper.GetParameterName("SistEndret1") + ", " +
                                       "AntallFeilForsok = " + DataHelper.GetParameterName("AntallFeilForsok1") + ", " +
                                       "PassordMaaByttes = " + DataHelper.GetParameterName("MaaByttes1") + ", " +
                                       "Sperret = " + DataHelper.GetParameterName("Sperret1") + ", " +
                                       "ForrigePassord1 = " + DataHelper.GetParameterName("ForrigePassord2") + ", " +
                                       "ForrigePassord2 = " + DataHelper.GetParameterName("ForrigePassord3") + ", " +
                                       "ForrigePassord3 = " + DataHelper.GetParameterName("ForrigePassord4") + ", " +
                                       "ForrigePassord4 = " + DataHelper.GetParameterName("ForrigePassord5") +
                                       " WHERE ansatt_nr = " + DataHelper.GetParameterName("EmployeeId1");
            // Only a DbException from the update is converted. Other failures pass through
            // unchanged.
            try
            {
                var dataHelper = DataHelper.GetDataHelperObject();
                // Empty history strings become null through EmptyString2Null. Example: a cargo
                // with ForrigePassord3 = "" stores NULL in slot 3. EmployeeId1 is bound without
                // DecimalMin2dcnull, unlike in the insert.
                parameters = new[]
                                 {
                                     DataHelper.GetParameter("PassordOppsettId1",
                                                             DataHelper.IntMin2inull(cargo.PassordOppsettId)),
                                     DataHelper.GetParameter("SistEndret1",
                                                             DataHelper.DateTime2dbDateTimeFormat(cargo.SistEndret)),
                                     DataHelper.GetParameter("AntallFeilForsok1",
                                                             DataHelper.IntMin2inull(cargo.AntallFeilForsok)),
                                     DataHelper.GetParameter("MaaByttes1", DataHelper.Bool2Int(cargo.MaaByttes)),
                                     DataHelper.GetParameter("Sperret1", DataHelper.Bool2Int(cargo.Sperret)),
                                     DataHelper.GetParameter("ForrigePassord2",
                                                             DataHelper.EmptyString2Null(cargo.ForrigePassord1)),
                                     DataHelper.GetParameter("ForrigePassord3",
                                                             DataHelper.EmptyString2Null(cargo.ForrigePassord2)),
                                     DataHelper.GetParameter("ForrigePassord4",
                                                             DataHelper.EmptyString2Null(cargo.ForrigePassord3)),
                                     DataHelper.GetParameter("ForrigePassord5",
                                                             DataHelper.EmptyString2Null(cargo.ForrigePassord4)),
                                     DataHelper.GetParameter("EmployeeId1", cargo.EmployeeId)
                                 };

                // The affected count comes back from either branch and is checked after the try.
                if (transaction == null)
                {
                    nRowsUpdated = dataHelper.ExecuteNonQuery(CommandType.Text, queryString, parameters);
                }
                else
                {
                    nRowsUpdated = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, queryString, parameters);
                }
            }
            catch (DbException e)
            {
                // The message carries the driver text but no inner exception.
                throw new CouldNotSaveDataException("Oppdatere passordinfo feilet. OppsettId=" + cargo.PassordOppsettId +
                                                    " AnsattNR=" + cargo.EmployeeId +
                                                    " Feilmelding:" + e.Message);
            }

            if (nRowsUpdated == 0)
            {
                throw new CouldNotSaveDataException("Oppdatere ingen rader i passordinfo. OppsettId=" + cargo.PassordOppsettId +
                                                    " AnsattNR=" + cargo.EmployeeId);
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Overwrites the stored history, counters and flags of one user row from the cargo. The
        /// WHERE compares bruker_id with cargo.BrukerId as it stands, while the insert stored the
        /// lowered form, so whether a mixed-case id matches depends on the database's collation.
        /// </summary>
        private void RedigerBrukerPassordInfo(PassordInfoCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { cargo, transaction });

            IDataParameter[] parameters;
            int nRowsUpdated;
            // The setup id is not in this update, so a user row keeps the PassordOppsettId it was
            // inserted with. Only the employee variant changes it.
            string queryString = "update passordInfo set " +
                                       "SistEndretPassord = " + DataHelper.GetParameterName("SistEndret1") + ", " +
                                       "AntallFeilForsok = " + DataHelper.GetParameterName("AntallFeilForsok1") + ", " +
                                       "PassordMaaByttes = " + DataHelper.GetParameterName("MaaByttes1") + ", " +
                                       "Sperret = " + DataHelper.GetParameterName("Sperret1") + ", " +
                                       "ForrigePassord1 = " + DataHelper.GetParameterName("ForrigePassord2") + ", " +
                                       "ForrigePassord2 = " + DataHelper.GetParameterName("ForrigePassord3") + ", " +
                                       "ForrigePassord3 = " + DataHelper.GetParameterName("ForrigePassord4") + ", " +
                                       "ForrigePassord4 = " + DataHelper.GetParameterName("ForrigePassord5") +
                                       " WHERE bruker_id = " + DataHelper.GetParameterName("BrukerId");
            // Only a DbException is converted in the catch below. Other failures reach the caller
            // as they are.
            try
            {
                var dataHelper = DataHelper.GetDataHelperObject();
                // The setup id is missing from both the SQL and this array, so the eight SET
                // values and BrukerId make nine parameters, against ten in the employee update.
                parameters = new[]
                                 {
                                     DataHelper.GetParameter("SistEndret1", DataHelper.DateTime2dbDateTimeFormat(cargo.SistEndret)),
                                     DataHelper.GetParameter("AntallFeilForsok1", DataHelper.IntMin2inull(cargo.AntallFeilForsok)),
                                     DataHelper.GetParameter("MaaByttes1", DataHelper.Bool2Int(cargo.MaaByttes)),
                                     DataHelper.GetParameter("Sperret1", DataHelper.Bool2Int(cargo.Sperret)),
                                     DataHelper.GetParameter("ForrigePassord2", DataHelper.EmptyString2Null(cargo.ForrigePassord1)),
                                     DataHelper.GetParameter("ForrigePassord3", DataHelper.EmptyString2Null(cargo.ForrigePassord2)),
                                     DataHelper.GetParameter("ForrigePassord4", DataHelper.EmptyString2Null(cargo.ForrigePassord3)),
                                     DataHelper.GetParameter("ForrigePassord5", DataHelper.EmptyString2Null(cargo.ForrigePassord4)),
                                     DataHelper.GetParameter("BrukerId", cargo.BrukerId)
                                 };

                if (transaction == null)
                {
                    nRowsUpdated = dataHelper.ExecuteNonQuery(CommandType.Text, queryString, parameters);
                }
                else
                {
                    nRowsUpdated = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, queryString, parameters);
                }
            }
            catch (DbException e)
            {
                throw new CouldNotSaveDataException("Oppdatere passordinfo feilet. OppsettId=" + cargo.PassordOppsettId +
                                                    " brukerID=" + cargo.BrukerId +
                                                    " Feilmelding:" + e.Message);
            }
            
            // A zero count means no row had this exact bruker_id. It is reported the same way as
            // in the employee update.
            if (nRowsUpdated == 0)
            {
                throw new CouldNotSaveDataException("Oppdatere ingen rader i passordinfo. OppsettId=" + cargo.PassordOppsettId +
                                                    " brukerID=" + cargo.BrukerId);
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Returns every locked PassordInfo row as a cargo, employee and user rows mixed. The
        /// reader is closed in finally even when the mapping throws.
        /// </summary>
        public List<PassordInfoCargo> ListRestrictedPassordInfoCargoes(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction });
            // The helper is fetched outside the try, and the method has no catch, so every failure
            // reaches the caller as it is.
            IDataHelper datHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            List<PassordInfoCargo> resList = new List<PassordInfoCargo>();
            
            // Only locked rows are returned, for employees and users alike. No rows gives an empty
            // list, not null, and database errors pass through unwrapped because there is no
            // catch.
            const string queryString = "SELECT * FROM PassordInfo WHERE Sperret = 1";
            try
            {
                // The Sperret filter is a literal in the SQL, so both calls run without a
                // parameter array.
                reader = transaction == null
                    ? datHelper.ExecuteReader(CommandType.Text, queryString)
                    : datHelper.ExecuteReader(transaction, CommandType.Text, queryString);

                // The reader wrapper is created once before the loop. Each property read takes the
                // current row, so the wrapper must be used only after reader.Read() returns true.
                var passInfoReader = new PassordInfoReader(reader);
                // Read() advances one row per pass and returns false after the last row. So an
                // empty result skips the loop and leaves resList empty.
                while (reader.Read())
                {
                    // These are the same eleven positional arguments as in the single-row readers,
                    // read from the row Read() has just made current.
                    resList.Add(new PassordInfoCargo(
                                     passInfoReader.AnsattNr,
                                     passInfoReader.BrukerId,
                                     passInfoReader.PassordOppsettId,
                                     passInfoReader.SistEndret,
                                     passInfoReader.AntallFeilForsok,
                                     passInfoReader.MaaByttes,
                                     passInfoReader.Sperret,
                                     passInfoReader.ForrigePassord1,
                                     passInfoReader.ForrigePassord2,
                                     passInfoReader.ForrigePassord3,
                                     passInfoReader.ForrigePassord4));
                }
            }
            finally
            {
                // This also runs when ExecuteReader threw. In that case reader is still null and
                // there is nothing to close.
                if (reader != null) reader.Close();    
            }
            
            // The list keeps the order in which the database returned the rows; with no ORDER BY,
            // that order is not fixed.
            Log.TraceExit(resList);
            return resList;
        }
    }
}
