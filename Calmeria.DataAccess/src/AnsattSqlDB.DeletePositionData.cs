/*
 * Reads and rewrites rows keyed by position number for the partial AnsattSqlDB class. It fetches
 * one deviation row for a set of positions and loads a full employee record by employee_id,
 * decrypting the password when the system's CryptIsOn setting is set. It also offers
 * single-statement deletes and updates that remove rows for a position, or move them from an old
 * position or manager id to a new one. Each method takes an optional ITransactionHelper: when one
 * is given the statement runs inside it, and when it is null the statement runs on its own, so a
 * caller can group several of these calls and commit or roll back the whole set. The methods share
 * no state with each other beyond the DataHelper factory and, for decryption, the
 * PasswordEncryptionKey member. Every reader is closed in a finally block, so a thrown error never
 * leaves one open.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

using SupportLibrary.Data;
using SupportLibrary.Exceptions;

using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.DataAccess.Ansatt;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Grunndata;
using Calmeria.DataAccess.Shared;
using Calmeria.Kryptering;

namespace Calmeria.DataAccess
{
    #region Ansatt
    public partial class AnsattSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// Returns the first ansatt_avvik row whose ansatt_nr is in positionsIdList and whose
        /// avvik_fradato equals startDato, or null when no row matches. Any further matching rows
        /// are ignored. Because the query has no ORDER BY, the database decides which row comes
        /// first when several match.
        /// </summary>
        public AnsattAvvikCargo HentAvvik(List<long> positionsIdList, DateTime startDato, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {positionsIdList, startDato, transaction });
            
            IDataHelper dh = DataHelper.GetDataHelperObject();
            String sqlString;
            AnsattAvvikCargo retVal = null;
            IDataReader reader = null;

            // The ids are longs, so they are joined straight into the SQL text as a comma list
            // rather than bound as parameters; only startDato is bound. Example: ids {12, 40}
            // produce the clause ansatt_nr IN(12,40).
            String positionIds = String.Join(",", Array.ConvertAll(positionsIdList.ToArray(), Convert.ToString));
            sqlString = String.Format("SELECT * FROM ansatt_avvik " +
                    "WHERE ansatt_nr IN({0}) " +
                    "AND avvik_fradato=" + DataHelper.GetParameterName("startDato"), positionIds);
            
            IDataParameter[] sqlParameters = {
                                         DataHelper.GetParameter("startDato", startDato),
                                     };

            try
            {
                // With a null transaction the query runs outside any transaction; otherwise it
                // runs inside the caller's one.
                reader = transaction == null ? dh.ExecuteReader(CommandType.Text, sqlString, sqlParameters) : dh.ExecuteReader(transaction, CommandType.Text, sqlString, sqlParameters);

                if (reader.Read())
                {
                    // The reader wrapper is created only after Read has returned true, so its
                    // properties are taken from the matched row.
                    PositionSickLeaveReader positionSickLeaveReader = new PositionSickLeaveReader(reader);
                    retVal = new AnsattAvvikCargo(positionSickLeaveReader.PositionId, 
                                                positionSickLeaveReader.DeviationId, 
                                                positionSickLeaveReader.FromDate, 
                                                positionSickLeaveReader.ToDate, 
                                                positionSickLeaveReader.DeviationType,
                                                positionSickLeaveReader.DeviationValue,
                                                positionSickLeaveReader.DeviationFlag,
                                                positionSickLeaveReader.Transferred,
                                                positionSickLeaveReader.UseHourlyWageRule,
                                                positionSickLeaveReader.ExternalId,
                                                positionSickLeaveReader.GroupingGuid,
                                                positionSickLeaveReader.DateType);
                }
            }
            finally
            {
                // The reader stays null when ExecuteReader throws, which is why it is checked
                // before closing.
                if (reader != null)
                    reader.Close();
            }

            Log.TraceExit(retVal);
            return retVal;
        }

        /// <summary>
        ///  Henter ut hele ansatt-recorden ut fra employee_id (lønn)
        /// </summary>
        /// <param name="employeeId"></param>
        /// <returns></returns>
        public AnsattCargo HentAnsattByEmployeeId(int employeeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { employeeId, transaction });

            GrunndataSqlDb gdDb = new GrunndataSqlDb();
            AnsattCargo retVal;
            IDataReader reader = null;
            IDataHelper dh = DataHelper.GetDataHelperObject();
            
            String password; 
            // The setting is read as text, parsed to int and converted to bool, so "0" gives false
            // and any other integer, such as "1", gives true. A non-numeric value makes int.Parse
            // throw before the employee query runs. The setting is read within the same
            // transaction as the query.
            bool brukerKryptering = Convert.ToBoolean(int.Parse(gdDb.HentWtSystemVerdi(wtSystemNokkelEnum.CryptIsOn, transaction)));

            String sqlString = "SELECT * FROM ansatt WHERE employee_id = " + DataHelper.GetParameterName("employeeId");

            try
            {

                // The parameter is declared with an integer type first, and its value is set on
                // the next line.
                IDataParameter[] sqlParameters = { 
                                                 DataHelper.GetParameter("employeeId", GeneralDbType.Integer)
                                             };
                sqlParameters[0].Value = employeeId;
                try
                {
                    // Any failure while running the query is rethrown as
                    // CouldNotFetchDataException with the employee id in the message and the
                    // original exception as its inner exception.
                    reader = transaction == null ? dh.ExecuteReader(CommandType.Text, sqlString, sqlParameters) : dh.ExecuteReader(transaction, CommandType.Text, sqlString, sqlParameters);
                }
                catch (Exception e)
                {
                    throw new CouldNotFetchDataException(String.Format("Error retrieving employee with employee_id={0}", employeeId), e);
                }

                // A missing row is reported as DataNotFoundException rather than a null return.
                // Only the first row is used; any further rows with the same employee_id are
                // ignored.
                if (!reader.Read())
                {
                    throw new DataNotFoundException(String.Format("Employee with employee_id = {0} not found.", employeeId));
                }

                AnsattViewReader ar = new AnsattViewReader(reader);
                
                // Henter passord og dekrypterer
                if (brukerKryptering)
                {
                    Krypterer krypter = new Krypterer();
                    password = krypter.Dekrypter(ar.Password, PasswordEncryptionKey);
                }
                else
                {
                    password = ar.Password;
                }

                // The arguments are positional, so their order must match the AnsattCargo
                // constructor exactly; swapping two values of the same type would still compile
                // but store wrong data. Email and Phone are trimmed, the password comes from the
                // branch above, and every other value is passed through from the reader unchanged.
                retVal = new AnsattCargo(ar.ExternalEmployeeId, ar.AnsattNr, ar.CompanyId, ar.DepartmentId, ar.AccessGroupId, ar.SalaryTableId, ar.PField1Id, ar.PField2Id,
                                ar.PField3Id, ar.PField4Id, ar.PField5Id, ar.FirstName, ar.LastName, ar.CardNumber, ar.SalaryId,
                                ar.Gender, ar.WorkingPercentage, ar.VacationRemaining, ar.MailboxNr, ar.PinCode, ar.PositionStartDate,
                                ar.PositionEndDate, ar.BirthDate, ar.NumberOfUsersAssigned, ar.PositionCategoryId, ar.VacationAllowanceOriginal,
                                ar.Initials, ar.SocialSecurityNumber, ar.VacationTaken, ar.VacationAllowanceCurrent, ar.MailboxDato, ar.UserName,
                                ar.CanFinishJob, ar.CostCenterId, ar.OplNr, ar.Oppdeling, ar.MailboxSentBy, ar.PositionLastChangedDate,
                                ar.PositionLastChangedBy, ar.DefaultJobSelection, ar.VacationCountedInDays, ar.SweWorkingDaysPerWeek, ar.SweDaysBeforeDoctorNotice,
                                ar.SweOvertimeAvailableHours, ar.SweOvertimeHoursLimit, ar.AnsAnsattNr, ar.MaxSickChild, ar.SelfDeclaredSuspendedUntilDate,
                                ar.VacationAllowanceLastYear, ar.IsWorkingShift, ar.CostCenterType, ar.VarExtraDefaultType, password, ar.SetupId,
                                ar.Email.Trim(), ar.Phone.Trim(), ar.ProjectSetupId, ar.VacationTransferYear, ar.CanEnterQtyDefects, 
                                ar.WintidOffice, ar.MintidMobile, ar.ManagerEmployeeId, ar.EmployeeId, ar.PositionId, ar.Description,
                                ar.VacationAllowanceWithoutPay, ar.VacationWithoutPayBalance, ar.EmployeeStartDate, ar.EmployeeEndDate, ar.HourlyWage,
                                ar.PositionCorrelationId, ar.ExternalPositionId);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            Log.TraceExit(retVal);
            return retVal;
        }

        #region For changing AnsattId
        /// <summary>
        /// Removes every employee_pos_pfield_filter row for positionId. There is no try/catch here,
        /// so database exceptions reach the caller exactly as the data helper throws them.
        /// </summary>
        public void DeleteEmployeePositionPfieldFilter(long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {positionId, transaction});
            
            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataParameter[] sqlParameters ={
                                                DataHelper.GetParameter("positionId", positionId),
                                            };
            var sqlString = "Delete from employee_pos_pfield_filter where position_id =" + DataHelper.GetParameterName("positionId");
            if (transaction == null)
                dh.ExecuteNonQuery(CommandType.Text, sqlString, sqlParameters);
            else
                dh.ExecuteNonQuery(transaction, CommandType.Text, sqlString, sqlParameters);

            Log.TraceExit();
        }

        /// <summary>
        /// Adds one filter row. The stored level is the single character at index 5 of pfieldLevel,
        /// parsed as an int: a string whose sixth character is '3' stores level 3. A string shorter
        /// than six characters throws ArgumentOutOfRangeException, and a non-digit there throws
        /// FormatException, both before any SQL runs.
        /// </summary>
        public void NewEmployeePositionPfieldFilter(long positionId, string pfieldLevel, string pfieldFilter, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionId, pfieldLevel, pfieldFilter, transaction});

            IDataHelper dh = DataHelper.GetDataHelperObject();
            // The level parameter is named "0", and the INSERT text below uses
            // GetParameterName("0"), which is how the value is bound to the first column.
            IDataParameter[] sqlParameters ={
                                                DataHelper.GetParameter("0", int.Parse(pfieldLevel.Substring(5, 1))),
                                                DataHelper.GetParameter("positionId", positionId),
                                                DataHelper.GetParameter("pfieldFilter", pfieldFilter)
                                            };
            var sqlString = "INSERT INTO employee_pos_pfield_filter (pfield_level, position_id, pfield_filter) VALUES (" +
                                DataHelper.GetParameterName("0") + "," + 
                                DataHelper.GetParameterName("positionId") + "," + 
                                DataHelper.GetParameterName("pfieldFilter") + ")";
            if (transaction == null)
                dh.ExecuteNonQuery(CommandType.Text, sqlString, sqlParameters);
            else
                dh.ExecuteNonQuery(transaction, CommandType.Text, sqlString, sqlParameters);

            Log.TraceExit();
        }

        /// <summary>
        /// Moves all pfield filter rows from oldPositionId to newPositionId by rewriting their
        /// position_id. Rows already on newPositionId stay alongside the moved ones unless a table
        /// constraint rejects the update. The UPDATE runs through ExecuteReader; the reader is only
        /// closed, and no row count is returned.
        /// </summary>
        public void ChangePositionIDInEmployeePosPfieldFilter(long oldPositionId, long newPositionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oldPositionId, newPositionId, transaction });

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            var sqlString = "update employee_pos_pfield_filter set position_id = " + DataHelper.GetParameterName("newPositionId") +
                                " where position_id = " + DataHelper.GetParameterName("oldPositionId");
            try
            {
                IDataParameter[] sqlParameters ={
                                            DataHelper.GetParameter("newPositionId", newPositionId),
                                            DataHelper.GetParameter("oldPositionId", oldPositionId)
                                        };
                reader = transaction == null ?
                    dh.ExecuteReader(CommandType.Text, sqlString, sqlParameters) :
                    dh.ExecuteReader(transaction, CommandType.Text, sqlString, sqlParameters);
            }
            finally
            {
                if (reader != null) reader.Close();
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Deletes the exp_project_allocation rows for positionId and returns how many were
        /// removed. Example: three rows for the position give 3. The result is 0 only when
        /// ExecuteReader returned no reader; a failing query throws instead.
        /// </summary>
        public int DeleteEmployeeProjectAllocationExports(long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionId, transaction });

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            var sqlString = "Delete from exp_project_allocation where position_id =" + DataHelper.GetParameterName("positionId");
            try
            {
                IDataParameter[] sqlParameters ={
                                            DataHelper.GetParameter("positionId", positionId)
                                        };
                reader = transaction == null ?
                    dh.ExecuteReader(CommandType.Text, sqlString, sqlParameters) :
                    dh.ExecuteReader(transaction, CommandType.Text, sqlString, sqlParameters);
            
            }
            finally
            {
                if (reader != null) reader.Close();
            }
            // RecordsAffected is read after Close because the count is only final once the reader
            // is closed. The nullable form lets the trace show no value when there was no reader.
            Log.TraceExit(reader == null ? default(int?) : reader.RecordsAffected);
            return reader == null ? 0 : reader.RecordsAffected;
        }

        /// <summary>
        /// Follows the same pattern as the method above, for exp_project_allocation_day, and
        /// returns the number of deleted rows.
        /// </summary>
        public int DeleteEmployeeProjectAllocationDayExports(long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionId, transaction});
            
            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            var sqlString = "Delete from exp_project_allocation_day where position_id =" + DataHelper.GetParameterName("positionId");
            try
            {
                IDataParameter[] sqlParameters ={
                                            DataHelper.GetParameter("positionId", positionId)
                                        };
                reader = transaction == null ?
                    dh.ExecuteReader(CommandType.Text, sqlString, sqlParameters) :
                    dh.ExecuteReader(transaction, CommandType.Text, sqlString, sqlParameters);

            }
            finally
            {
                if (reader != null) reader.Close();
            }
            Log.TraceExit(reader == null ? default(int?) : reader.RecordsAffected);
            return reader == null ? 0 : reader.RecordsAffected;
        }

        /// <summary>
        /// Deletes the ep_project_allocation rows for positionId. Only DbException is caught: it is
        /// logged, then rethrown as CouldNotDeleteDataException carrying the position id. Other
        /// exception types pass through unchanged.
        /// </summary>
        public void DeleteProjectAllocationsForPosition(long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionId, transaction });
            var dh = DataHelper.GetDataHelperObject();
            var param = new[] { DataHelper.GetParameter("positionId", positionId) };
            var sql = "DELETE FROM ep_project_allocation WHERE position_id=" + DataHelper.GetParameterName("positionId") + " ";
            try
            {
                if (transaction == null) dh.ExecuteNonQuery(CommandType.Text, sql, param);
                else dh.ExecuteNonQuery(transaction, CommandType.Text, sql, param);
            }
            catch (DbException e)
            {
                Log.TraceCatch(e);
                throw new CouldNotDeleteDataException(string.Format("Could not delete project allocations for position {0}", positionId), e);
            }
            Log.TraceExit();
        }
        
        /// <summary>
        /// Works like the method above, for ep_project_allocation_log, with the same DbException
        /// wrapping.
        /// </summary>
        public void DeleteProjectAllocationsLogsForPosition(long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionId, transaction });
            var dh = DataHelper.GetDataHelperObject();
            var param = new[] { DataHelper.GetParameter("positionId", positionId) };
            var sql = "DELETE FROM ep_project_allocation_log WHERE position_id=" + DataHelper.GetParameterName("positionId");
            try
            {
                if (transaction == null) dh.ExecuteNonQuery(CommandType.Text, sql, param);
                else dh.ExecuteNonQuery(transaction, CommandType.Text, sql, param);
            }
            catch (DbException e)
            {
                Log.TraceCatch(e);
                throw new CouldNotDeleteDataException(string.Format("Could not delete project allocations logs for position {0}", positionId), e);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Deletes the shift_reserve_date rows for positionId. A DbException is logged and wrapped
        /// in CouldNotDeleteDataException; other exception types are not caught.
        /// </summary>
        public void DeleteShiftReserveDatesForPosition(long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionId, transaction });
            var dh = DataHelper.GetDataHelperObject();
            var param = new[] { DataHelper.GetParameter("positionId", positionId) };
            var sql = "DELETE FROM shift_reserve_date WHERE position_id=" + DataHelper.GetParameterName("positionId");
            try
            {
                if (transaction == null) dh.ExecuteNonQuery(CommandType.Text, sql, param);
                else dh.ExecuteNonQuery(transaction, CommandType.Text, sql, param);
            }
            catch (DbException e)
            {
                Log.TraceCatch(e);
                throw new CouldNotDeleteDataException(string.Format("Could not delete shift reserve dates for position {0}", positionId), e);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Rewrites position_id from oldPositionId to newPositionId in exp_project_allocation.
        /// Nothing is returned, so callers cannot tell how many rows moved. Database errors are not
        /// wrapped.
        /// </summary>
        public void ChangeEmployeeIdInProjectAllocationExports(long oldPositionId, long newPositionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oldPositionId, newPositionId, transaction });

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            var sqlString = "update exp_project_allocation set position_id = " + DataHelper.GetParameterName("newPositionId") +
                            " where position_id = " + DataHelper.GetParameterName("oldPositionId");
            try
            {
                IDataParameter[] sqlParameters ={
                                            DataHelper.GetParameter("newPositionId", newPositionId),
                                            DataHelper.GetParameter("oldPositionId", oldPositionId)
                                        };
                reader = transaction == null ?
                    dh.ExecuteReader(CommandType.Text, sqlString, sqlParameters) :
                    dh.ExecuteReader(transaction, CommandType.Text, sqlString, sqlParameters);
            }
            finally
            {
                if (reader != null) reader.Close();
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Makes the same position_id move as the method above, in exp_project_allocation_day.
        /// </summary>
        public void ChangeEmployeeIdInProjectAllocationDayExports(long oldPositionId, long newPositionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oldPositionId, newPositionId, transaction });

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            var sqlString = "update exp_project_allocation_day set position_id = " + DataHelper.GetParameterName("newPositionId") +
                                " where position_id = " + DataHelper.GetParameterName("oldPositionId");
            try
            {
                IDataParameter[] sqlParameters ={
                                            DataHelper.GetParameter("newPositionId", newPositionId),
                                            DataHelper.GetParameter("oldPositionId", oldPositionId)
                                        };
                reader = transaction == null ?
                    dh.ExecuteReader(CommandType.Text, sqlString, sqlParameters) :
                    dh.ExecuteReader(transaction, CommandType.Text, sqlString, sqlParameters);
            }
            finally
            {
                if (reader != null) reader.Close();
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Moves subgroup selections from oldPositionId to newPositionId through DapperHelper
        /// instead of IDataHelper; logging comes from the [Log] attribute rather than explicit
        /// trace calls. The anonymous object's property names are the same names passed to
        /// GetParameterName, which is how each value reaches its placeholder.
        /// </summary>
        [Log]
        public void ChangePositionIdInSubgroups(long oldPositionId, long newPositionId, ITransactionHelper t)
        {
            var sql =
                "UPDATE ansatt_frigruppe_utvalg SET ansatt_nr = " + DataHelper.GetParameterName("newPositionId") + 
                " WHERE ansatt_nr = " + DataHelper.GetParameterName("oldPositionId");
            var param = new {
                newPositionId,
                oldPositionId
            };
            DapperHelper.Execute(sql, param, t);
        }

        /// <summary>
        /// Changes the manager in avdeling from oldManagerId to newManagerId for every department
        /// that has oldManagerId. The new id passes through DataHelper.IntMin2inull before binding,
        /// while the old id is bound as given.
        /// </summary>
        public void ChangeManagerIdInDepartments(int oldManagerId, int newManagerId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oldManagerId, newManagerId, transaction });

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            var sqlString = "update avdeling set manager_ansatt_nr = " + DataHelper.GetParameterName("newManagerId") +
                            " where manager_ansatt_nr = " + DataHelper.GetParameterName("oldManagerId");
            try
            {
                IDataParameter[] sqlParameters ={
                                            DataHelper.GetParameter("newManagerId", DataHelper.IntMin2inull(newManagerId)),
                                            DataHelper.GetParameter("oldManagerId", oldManagerId)
                                        };
                reader = transaction == null ?
                    dh.ExecuteReader(CommandType.Text, sqlString, sqlParameters) :
                    dh.ExecuteReader(transaction, CommandType.Text, sqlString, sqlParameters);
            }
            finally
            {
                if (reader != null) reader.Close();
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Clears logginn_passord for every ansatt row whose ansatt_nr is in the list, but never
        /// touches the row with ansatt_nr -999999. SQLHelper.ExpandInClause builds the condition,
        /// with 1000 as its size argument, and writes the ids into the SQL text, so no parameters
        /// are bound.
        /// </summary>
        public void SetLogginnPassordToNullForAnsattNrsInList(List<long> ansattNrList, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { ansattNrList, transaction });

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            // The parentheses around {0} keep the whole generated condition grouped before the
            // AND, so an OR between its parts cannot bypass the -999999 exclusion.
            const string sqlTemplate = "UPDATE ansatt SET logginn_passord = NULL WHERE ({0}) AND ansatt.ansatt_nr <> -999999";

            try
            {
                string sqlString = string.Format(sqlTemplate,
                   SQLHelper.ExpandInClause("ansatt_nr IN ({0})", ansattNrList, 1000));

                reader = transaction == null ?
                    dh.ExecuteReader(CommandType.Text, sqlString) :
                    dh.ExecuteReader(transaction, CommandType.Text, sqlString);
            }
            catch (Exception e)
            {
                // The failure is logged and then rethrown with a bare throw, which keeps the
                // original exception and its stack trace.
                Log.TraceCatch("Failure setting logginn_passord to null for ansatt nrs in list " + ansattNrList, e);
                throw;
            }
            finally
            {
                if (reader != null) reader.Close();
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Makes the same manager reassignment as in departments, applied to ansatt rows whose
        /// manager_ansatt_nr is oldManagerId. The row with ansatt_nr -999999 is excluded.
        /// </summary>
        public void ChangeManagerIdInEmployees(int oldManagerId, int newManagerId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { oldManagerId, newManagerId, transaction });

            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            var sqlString = "update ansatt set manager_ansatt_nr = " + DataHelper.GetParameterName("newManagerId") +
                                " where manager_ansatt_nr = " + DataHelper.GetParameterName("oldManagerId") + " AND ansatt.ansatt_nr <> -999999";
            try
            {
                IDataParameter[] sqlParameters ={
                                            DataHelper.GetParameter("newManagerId", DataHelper.IntMin2inull(newManagerId)),
                                            DataHelper.GetParameter("oldManagerId", oldManagerId)
                                        };
                reader = transaction == null ?
                    dh.ExecuteReader(CommandType.Text, sqlString, sqlParameters) :
                    dh.ExecuteReader(transaction, CommandType.Text, sqlString, sqlParameters);
            }
            finally
            {
                if (reader != null) reader.Close();
            }
            Log.TraceExit();
        }
        
        /// <summary>
        /// Lists one position's subgroup selections as triples of (positionId, frigruppe_id,
        /// frigruppe_utvalg_nr). If nothing matches, the result is an empty list, not null.
        /// </summary>
        public RelationValueList<long, int, int> ListPositionSubGroups(long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {positionId, transaction});
            
            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            var list = new RelationValueList<long, int, int>();
            var sqlString = "SELECT frigruppe_id, frigruppe_utvalg_nr, ansatt_nr FROM ansatt_frigruppe_utvalg WHERE ansatt_nr = " + DataHelper.GetParameterName("positionId");
            try
            {
                IDataParameter[] sqlParameters ={
                                            DataHelper.GetParameter("positionId", positionId)
                                        };
                reader = transaction == null ?
                    dh.ExecuteReader(CommandType.Text, sqlString, sqlParameters):
                    dh.ExecuteReader(transaction, CommandType.Text, sqlString, sqlParameters);
                // The wrapper is created once on the reader and queried after each Read call
                // inside the loop.
                var psgr = new PositionSubGroupsReader(reader);
                while (reader.Read())
                {
                    // The first value is the positionId argument, not the ansatt_nr column. The
                    // WHERE clause filters on positionId, so the two are always equal.
                    list.Add(positionId, psgr.FrigruppeId, psgr.FrigruppeUtvalgNr);
                }
            }
            finally
            {
                if (reader != null) reader.Close();
            }
            Log.TraceExit(list);
            return list;
        }
        
        /// <summary>
        /// Deletes all ansatt_frigruppe_utvalg rows for positionId. It returns the count from
        /// RecordsAffected, read after Close, or 0 when no reader was returned.
        /// </summary>
        public int DeleteEmployeePositionSubGroupsSelection(long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionId, transaction });
            
            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            var sqlString = "Delete from ansatt_frigruppe_utvalg where ansatt_nr =" + DataHelper.GetParameterName("positionId");
            try
            {
                    IDataParameter[] sqlParameters ={
                                            DataHelper.GetParameter("positionId", positionId)
                                        };
                    reader = transaction == null ?
                        dh.ExecuteReader(CommandType.Text, sqlString, sqlParameters) :
                        dh.ExecuteReader(transaction, CommandType.Text, sqlString, sqlParameters);
            }
            finally
            {
                if (reader != null) reader.Close();
            }
            Log.TraceExit(reader == null ? default(int?) : reader.RecordsAffected);
            return reader == null ? 0 : reader.RecordsAffected;
        }

        /// <summary>
        /// Deletes the behandletvarsling rows whose ansattnr equals positionId. Any exception is
        /// logged and rethrown as CouldNotFetchDataException, with the original as its inner
        /// exception.
        /// </summary>
        public void DeleteBehandletVarsling(long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {positionId, transaction});
            
            string sql = "DELETE FROM behandletvarsling WHERE ansattnr=" + DataHelper.GetParameterName("positionId");
            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataParameter[] parms = { DataHelper.GetParameter("positionId", positionId) };
            try
            {
                if (transaction == null)
                    dh.ExecuteNonQuery(CommandType.Text, sql, parms);
                else
                    dh.ExecuteNonQuery(transaction, CommandType.Text, sql, parms);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                throw new CouldNotFetchDataException("Unable to delete from behandletvarsling.", e);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Deletes the beregningslogg rows whose ansattnr equals positionId, using the same logging
        /// and CouldNotFetchDataException wrapping as the method above.
        /// </summary>
        public void DeleteBeregningslogg(long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionId, transaction});
            
            string sql = "DELETE FROM beregningslogg WHERE ansattnr=" + DataHelper.GetParameterName("positionId");
            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataParameter[] parms = { DataHelper.GetParameter("positionId", positionId) };
            try
            {
                if (transaction == null)
                    dh.ExecuteNonQuery(CommandType.Text, sql, parms);
                else
                    dh.ExecuteNonQuery(transaction, CommandType.Text, sql, parms);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                throw new CouldNotFetchDataException("Unable to delete from beregningslogg.", e);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Deletes the importberegningsskjema rows whose ansatt_nr equals positionId. Any exception
        /// is wrapped in CouldNotFetchDataException after being logged.
        /// </summary>
        public void DeleteImportBeregningsskjema(long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionId, transaction });
            string sql = "DELETE FROM importberegningsskjema WHERE ansatt_nr=" + DataHelper.GetParameterName("positionId");
            
            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataParameter[] parms = { DataHelper.GetParameter("positionId", positionId) };
            try
            {
                if (transaction == null)
                    dh.ExecuteNonQuery(CommandType.Text, sql, parms);
                else
                    dh.ExecuteNonQuery(transaction, CommandType.Text, sql, parms);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                throw new CouldNotFetchDataException("Unable to delete from importberegningsskjema.", e);
            }
            Log.TraceExit();
        }
       
        /// <summary>
        /// Deletes the lonn_eksport rows whose ansatt_nr equals positionId. Any exception is
        /// wrapped in CouldNotFetchDataException after being logged.
        /// </summary>
        public void DeleteLonnEksport(long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionId, transaction });
            
            string sql = "DELETE FROM lonn_eksport WHERE ansatt_nr=" + DataHelper.GetParameterName("positionId");
            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataParameter[] parms = { DataHelper.GetParameter("positionId", positionId) };
            try
            {
                if (transaction == null)
                    dh.ExecuteNonQuery(CommandType.Text, sql, parms);
                else
                    dh.ExecuteNonQuery(transaction, CommandType.Text, sql, parms);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                throw new CouldNotFetchDataException("Unable to delete from lonn_eksport.", e);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Deletes the lonn_eksport_backup rows whose ansatt_nr equals positionId, with the same
        /// error wrapping as the method above.
        /// </summary>
        public void DeleteLonnEksportBackup(long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionId, transaction});
            
            string sql = "DELETE FROM lonn_eksport_backup WHERE ansatt_nr=" + DataHelper.GetParameterName("positionId");
            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataParameter[] parms = { DataHelper.GetParameter("positionId", positionId) };
            try
            {
                if (transaction == null)
                    dh.ExecuteNonQuery(CommandType.Text, sql, parms);
                else
                    dh.ExecuteNonQuery(transaction, CommandType.Text, sql, parms);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                throw new CouldNotFetchDataException("Unable to delete from lonn_eksport_backup.", e);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Deletes the mps rows whose mps_ansatt_nr equals positionId. Any exception is logged and
        /// rethrown as CouldNotFetchDataException.
        /// </summary>
        public void DeleteMps(long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {positionId, transaction});
            string sql = "DELETE FROM mps WHERE mps_ansatt_nr=" + DataHelper.GetParameterName("positionId");
            IDataHelper dh = DataHelper.GetDataHelperObject();
            IDataParameter[] parms = { DataHelper.GetParameter("positionId", positionId) };
            try
            {
                if (transaction == null)
                    dh.ExecuteNonQuery(CommandType.Text, sql, parms);
                else
                    dh.ExecuteNonQuery(transaction, CommandType.Text, sql, parms);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                throw new CouldNotFetchDataException("Unable to delete from mps.", e);
            }
            Log.TraceExit();
        }

        #endregion
    }
    #endregion
}
