/*
 * Reads and writes employee notification settings in the employee_notif table, and maps rows of
 * position queries to typed properties. ListEmployeeNotificationCargosForDateList joins employees
 * to their settings of one type, their staffing positions over a date span and their skills. It
 * folds rows that carry skills into one NotificationCargo per position. The other methods list,
 * count, insert, update and delete employee_notif rows. Each builds parameterised SQL, runs it
 * inside the caller's transaction when one is given and without one otherwise, and wraps database
 * failures in library exceptions that carry a resource name. The two reader classes pass an enum
 * type to DataReaderWrapper and find each column's position in indexArray by the enum member's
 * value.
 */
using log4net;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.ShiftPlan;
using Calmeria.DataAccess.Felles;

namespace Calmeria.DataAccess.Ansatt
{
    /// <summary>
    ///     Class for employees
    /// </summary>
    /// 
    public class EmployeeNotificationSqlDb : AbstractDataAccess
    {
        /// <summary>
        /// Static, so one trace logger serves every instance; each public method logs its arguments
        /// on entry and its result on exit through it.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(EmployeeNotificationSqlDb));
        /// <summary>
        /// Fills the named placeholders {departmentsQuery} and {minDifferenceInDays} in the SQL
        /// text of the date-list query. These parts are pasted in as text, not bound as parameters.
        /// </summary>
        private readonly FormatterWithNamedParameters _formatter = new FormatterWithNamedParameters();

        /// <summary>
        /// Returns the notification settings of the given type for employees whose staffing
        /// position covers the whole span of dateIntervalList. There is one entry per position when
        /// the employee has skills, with all of that position's skills collected in
        /// SkillKeyValuePairs. dateIntervalList must hold at least one interval, because Min and
        /// Max over an empty sequence of DateTime throw InvalidOperationException. That exception
        /// is caught below, logged and rethrown.
        /// </summary>
        public List<NotificationCargo> ListEmployeeNotificationCargosForDateList(string notificationType, List<DateTimeInterval> dateIntervalList, List<int> validDepartments, bool useMinimumDifferenceInDays, ITransactionHelper transaction)
        {
            Log.TraceEntry(notificationType, dateIntervalList, validDepartments, useMinimumDifferenceInDays, transaction);
            IDataReader dataReader = null;
            IDataHelper dh = SupportLibrary.Data.DataHelper.GetDataHelperObject();
            var beans = new List<NotificationCargo>();
            // The notification type and both dates are bound parameters, while the two brace
            // placeholders are replaced as text before execution. The join keeps settings whose
            // days_for_msgs reaches minDifferenceInDays, or is 0. The position must start on or
            // before dateMin and be open-ended or end on or after dateMax. The LEFT JOINs keep
            // employees without skills, with null skill columns, and give one row per skill for
            // those with several.
            string sql = @"SELECT  e.employee_id, e.email, e.phone, ep.department_id, ep.position_id, s.skill_set_id, s.id as skill_id,
                        ep.position_start_date, ep.position_end_date, en.days_for_msgs, en.send_workday_notifs
                FROM employee e
                INNER JOIN employee_notif en ON 
                        e.employee_id = en.employee_id AND en.notification_type = " + SupportLibrary.Data.DataHelper.GetParameterName("notificationType") + @" AND (en.days_for_msgs >= {minDifferenceInDays} OR en.days_for_msgs = 0)
                INNER JOIN employee_position ep ON 
                        e.employee_id = ep.employee_id
                        AND ep.position_id <> -999999
                        AND (ep.position_start_date <= " + SupportLibrary.Data.DataHelper.GetParameterName("dateMinParameter") + " AND (ep.position_end_date IS NULL OR ep.position_end_date >= " + SupportLibrary.Data.DataHelper.GetParameterName("dateMaxParameter") + @"))
                        AND setup_id IN (SELECT OppsettId FROM ApplikasjonOppsett WHERE IsStaffing = 1)
                        {departmentsQuery}
                LEFT JOIN skill_employee_assignment sea ON ep.employee_id = sea.employee_id
                LEFT JOIN skill s ON sea.skill_id = s.id
                WHERE ep.deleted = 0";
            try
            {
                // Local date with no time part; the day differences below are measured from it.
                DateTime today = DateTime.Today.Date;
                // dateMin is the earliest start and dateMax the latest end across all intervals,
                // both cut to the date, so the span they form covers every interval.
                DateTime dateMin = dateIntervalList.Select(x => x.Start).Min().Date;
                DateTime dateMax = dateIntervalList.Select(x => x.End).Max().Date;
                int minDifferenceInDays = 0;
                // Example: today 10 Jan with intervals 12–15 Jan and 20–22 Jan gives dateMin 12
                // Jan and dateMax 22 Jan. With useMinimumDifferenceInDays the threshold is 2 days;
                // without it, 12 days. Both operands are whole dates, so the int cast drops
                // nothing.
                if (useMinimumDifferenceInDays)
                {
                    minDifferenceInDays = (int)(dateMin - today.Date).TotalDays;
                }
                else
                {
                    minDifferenceInDays = (int)(dateMax - today).TotalDays;
                }

                // A span already in the past gives a negative difference. It is raised to 0, so
                // the filter then admits any non-negative days_for_msgs.
                if (minDifferenceInDays < 0)
                {
                    minDifferenceInDays = 0; //If employee has messages turned off min difference in days will not be used in the select query, so it doesn't matter.
                }

                // Each name here must match the name passed to GetParameterName in the SQL text,
                // or the placeholder stays unbound.
                IDataParameter[] parameters = new[] { 
                    SupportLibrary.Data.DataHelper.GetParameter("notificationType", notificationType),
                    SupportLibrary.Data.DataHelper.GetParameter("dateMinParameter", dateMin),
                    SupportLibrary.Data.DataHelper.GetParameter("dateMaxParameter", dateMax)
      
            };
                string departmentsQuery = "";
                // With a null or empty department list the placeholder becomes an empty string,
                // and the query then applies no department filter at all.
                if (validDepartments != null && validDepartments.Count > 0) {
                    departmentsQuery = "AND "; //To make sure that the query will be structured like "AND ep.department_id IN (<all ids>)
                    departmentsQuery += SQLHelper.ExpandInClause("ep.department_id IN ({0})", validDepartments);
                }                
                // Keys must spell the placeholders exactly as they appear in the SQL.
                // minDifferenceInDays is an int and ends up in the query as literal text.
                var queryInsert = new Dictionary<string, object> {{ "departmentsQuery", departmentsQuery
                }, { "minDifferenceInDays", minDifferenceInDays } };
                string sqlFormatted = _formatter.Format(sql, queryInsert);

                // The same choice is made in every method of this class: the overload without a
                // transaction when none is passed, otherwise the one that runs within the caller's
                // transaction.
                dataReader = transaction == null ?
                     dh.ExecuteReader(CommandType.Text, sqlFormatted, parameters)
                     : dh.ExecuteReader(transaction, CommandType.Text, sqlFormatted, parameters);

                // The wrapper reads from the reader's current row, so its properties give new
                // values after each Read call.
                var notificationSettingsCargos = new NotificationCargoReader(dataReader);
                while (dataReader.Read())
                {
                    // A cargo is built for every row, even when the row only adds a skill to an
                    // entry that already exists and this object is then discarded.
                    NotificationCargo notificationCargo = new NotificationCargo
                    {
                        PositionId = notificationSettingsCargos.PositionId,
                        EmployeeId = notificationSettingsCargos.EmployeeId,
                        Phone = notificationSettingsCargos.Phone,
                        DepartmentId = notificationSettingsCargos.DepartmentId,
                        Email = notificationSettingsCargos.Email,
                        DaysToGetMsgsFor = notificationSettingsCargos.DaysForMsgs,
                        PositionStartDate = notificationSettingsCargos.PositionStartDate,
                        PositionEndDate = notificationSettingsCargos.PositionEndDate,
                        SendNotifsOnWorkDays = notificationSettingsCargos.SendWorkdayNotifs,
                        SkillKeyValuePairs = new List<KeyValuePair<int, int>>() { },
                    };
                    // The code treats int.MinValue in either skill column as no skill; both ids
                    // must be present for a pair to be recorded.
                    bool employeeHasSkill = notificationSettingsCargos.SkillSetId != int.MinValue
                        && notificationSettingsCargos.SkillId != int.MinValue;
                    if (employeeHasSkill)
                    {
                        notificationCargo.SkillKeyValuePairs.Add(new KeyValuePair<int, int>(notificationSettingsCargos.SkillSetId, notificationSettingsCargos.SkillId));
                    }
                    // Rows with a skill merge by PositionId. Example: position 7 with skills
                    // (1,10) and (1,11) gives one cargo holding both pairs. Rows without a skill
                    // are always appended as an entry of their own.
                    if (employeeHasSkill)
                    {
                        if (beans.Any(x => x.PositionId == notificationSettingsCargos.PositionId)) //if employee has multiple skills
                        {
                            // The match is on PositionId alone; the first cargo found with that
                            // position receives the extra skill pair.
                            beans.First(x => x.PositionId == notificationSettingsCargos.PositionId).SkillKeyValuePairs.Add(new KeyValuePair<int, int>(notificationSettingsCargos.SkillSetId, notificationSettingsCargos.SkillId));
                        }
                        else
                        {
                            beans.Add(notificationCargo);
                        }
                    }
                    else
                    {
                        beans.Add(notificationCargo);
                    }
                }

                Log.TraceExit(beans);
                return beans;
            }
            catch (Exception e)
            {
                // Logs with the notification type and rethrows the same exception with a bare
                // throw, which keeps its original stack trace.
                Log.TraceCatch("Getting employee notifications for date list failed for notificationType = " + notificationType, e);
                throw;
            }
            finally
            {
                // The reader is closed on both success and failure. It is still null when the
                // failure came before the query ran, such as on an empty interval list.
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }
        }

        /// <summary>
        ///     List employees notifications for employee
        /// </summary>
        /// 
        public List<EmployeeNotificationCargo> ListEmployeeNotificationsForEmployee(int employeeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, transaction);
            IDataReader dataReader = null;
            IDataHelper dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();
            var beans = new List<EmployeeNotificationCargo>();
            // Returns every employee_notif row of the employee, whatever the notification type;
            // the list is empty when none exist.
            string sql = "Select id, employee_id, notification_type, days_for_msgs, send_workday_notifs From employee_notif Where employee_id = " + SupportLibrary.Data.DataHelper.GetParameterName("employeeId");

            try
            {
                // Only running the query is wrapped here. Errors raised while reading rows further
                // down propagate unwrapped, though the outer finally still closes the reader.
                try
                {
                    IDataParameter[] parameters = new[] {
                        SupportLibrary.Data.DataHelper.GetParameter("employeeId", employeeId) 
                    };
                    dataReader = transaction == null ?
                        dataHelper.ExecuteReader(CommandType.Text, sql, parameters)
                        : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);

                }
                catch (DbException dbEx)
                {
                    // A DbException adds its own message to the text. Any other exception is
                    // wrapped the same way without it. Both keep the original as inner exception
                    // and share one resource name.
                    var newEx = new CouldNotFetchDataException("Getting employee notifiaction settings failed for employee_id=" + employeeId.ToString() + " Feilmelding:" + dbEx.Message, dbEx);
                    newEx.ResourceName = "WinTidFM_MinTid_Fravaer_KlarteIkkeHenteFravaer";
                    throw newEx;
                }
                catch (Exception ex)
                {
                    var newEx = new CouldNotFetchDataException("Getting employee notifiaction settings failed for employee_id=" + employeeId.ToString(), ex);
                    newEx.ResourceName = "WinTidFM_MinTid_Fravaer_KlarteIkkeHenteFravaer";
                    throw newEx;
                }

                var empNotifiCargos = new EmployeeNotificationReader(dataReader);
                while (dataReader.Read())
                {
                    // Constructor argument order is id, employee id, notification type, number of
                    // days, workday flag.
                    var empNotifiCargo = new EmployeeNotificationCargo(empNotifiCargos.Id,
                        empNotifiCargos.EmployeeId, empNotifiCargos.NotificationType, empNotifiCargos.NumberOfDaysToGetMsgsFor,
                        empNotifiCargos.SendWorkdayNotifs);
                    beans.Add(empNotifiCargo);
                }

            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }
            Log.TraceExit(beans);
            return beans;
        }

        /// <summary>
        /// Returns true when at least one employee_notif row exists for this employee and type.
        /// COUNT(*) comes back as an object and is converted with Convert.ToInt32 before comparing
        /// to 0.
        /// </summary>
        public bool CheckIfEmployeeNotificationIsSet(int employeeId, string notificationType, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, notificationType, transaction);
            bool isSet;
            string sql = "SELECT COUNT(*) FROM employee_notif WHERE employee_id = " + SupportLibrary.Data.DataHelper.GetParameterName("employeeId") 
                + " AND notification_type = " + SupportLibrary.Data.DataHelper.GetParameterName("notificationType");

            try
            {
                IDataHelper dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();
                IDataParameter[] parameters = new[] {
                    SupportLibrary.Data.DataHelper.GetParameter("employeeId", employeeId),
                    SupportLibrary.Data.DataHelper.GetParameter("notificationType", notificationType)
                };
                isSet = Convert.ToInt32(transaction == null ?
                        dataHelper.ExecuteScalar(CommandType.Text, sql, parameters)
                        : dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters)
                    ) != 0;
            }
            catch (DbException dbEx)
            {
                // Only DbException is translated. The new exception carries the database message
                // as text but not the original exception, and any other exception type propagates
                // as it is.
                var newEx = new CouldNotSaveDataException("Checking of employee_notif failed: EmployeeId=" + employeeId.ToString() + " Feilmelding:" + dbEx.Message);
                newEx.ResourceName = "CouldNotSaveProgramCargo";
                throw newEx;
            }
            Log.TraceExit(isSet);
            return isSet;
        }

        /// <summary>
        ///     Delete employee notifications for employee
        /// </summary>
        /// 
        public void DeleteEmployeeNotificationsForEmployee(int employeeId, string notificationType, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, transaction);
            // Removes only the rows of the given type for the employee. The affected-row count is
            // not read, so deleting nothing raises no error.
            string sql = "DELETE FROM employee_notif WHERE employee_id=" + SupportLibrary.Data.DataHelper.GetParameterName("employeeId") + " AND notification_type=" + SupportLibrary.Data.DataHelper.GetParameterName("notificationType");

            try
            {
                IDataHelper dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();
                IDataParameter[] parameters = new[] {
                    SupportLibrary.Data.DataHelper.GetParameter("employeeId", employeeId),
                    SupportLibrary.Data.DataHelper.GetParameter("notificationType", notificationType)
                };
                // The trace entry above logs the employee and transaction but not the notification
                // type.
                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
                }
            }
            catch (DbException dbEx)
            {
                var newEx = new CouldNotSaveDataException("Deleting employee_notif failed: EmplyeeId=" + employeeId.ToString() + " Feilmelding:" + dbEx.Message);
                newEx.ResourceName = "WinTidFM_MinTid_Fravaer_KlarteIkkeSlettePlanlagtFravaer";
                throw newEx;
            }
            Log.TraceExit();
        }


        /// <summary>
        /// Removes all employee_notif rows of the employee regardless of type.
        /// </summary>
        public void DeleteEmployeeNotif(int employeeId, ITransactionHelper transaction)
        {

            Log.TraceEntry(employeeId, transaction);
            IDataHelper dh = SupportLibrary.Data.DataHelper.GetDataHelperObject();
            string sql = "DELETE FROM employee_notif WHERE employee_id=" + SupportLibrary.Data.DataHelper.GetParameterName("employeeId");

            try
            {
                IDataParameter[] parameters = new[] { SupportLibrary.Data.DataHelper.GetParameter("employeeId", employeeId) };
                if (transaction == null)
                { dh.ExecuteNonQuery(CommandType.Text, sql, parameters); }
                else
                { dh.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters); }
            }
            catch (Exception ex)
            {
                // Unlike the other methods, this catch takes every exception type and keeps it as
                // the inner exception of the CouldNotDeleteDataException.
                CouldNotDeleteDataException newEx = new CouldNotDeleteDataException(string.Format("Failed to delete employee_notif for the selected employee: {0}", employeeId), ex);
                newEx.ResourceName = "WinTidFM_Generell_KlarteIkkeSletteData";

                throw newEx;
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Inserts one employee_notif row and returns its new id. It does not check whether a row
        /// for this employee and type already exists; CheckIfEmployeeNotificationIsSet answers
        /// that.
        /// </summary>
        public int SaveEmployeeNotification(int employeeId, string notificationType, int? numberOfDaysForMsg, bool sendNotifsOnWorkDays, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, notificationType, numberOfDaysForMsg, sendNotifsOnWorkDays, transaction);
            int id;
            // INSERT and SELECT run as one batch. SCOPE_IDENTITY is SQL Server's identity value of
            // the row just inserted in this scope, and the SELECT assigns it to the Seq output
            // parameter instead of returning it as a result.
            string sql = "INSERT INTO employee_notif(employee_id,notification_type, days_for_msgs, send_workday_notifs) Values(" + SupportLibrary.Data.DataHelper.GetParameterName("employeeId") + "," + SupportLibrary.Data.DataHelper.GetParameterName("notificationType") + "," + SupportLibrary.Data.DataHelper.GetParameterName("numberOfDaysForMsg") + "," + SupportLibrary.Data.DataHelper.GetParameterName("sendNotifsOnWorkDays") + ") SELECT " + SupportLibrary.Data.DataHelper.GetParameterName("Seq") + " = SCOPE_IDENTITY()";

            try
            {
                IDataHelper dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();
                // A null or negative window is stored as 0. The date-list query treats 0 as
                // matching any threshold through its days_for_msgs = 0 branch.
                if (numberOfDaysForMsg == null || numberOfDaysForMsg < 0)
                {
                    numberOfDaysForMsg = 0;
                }
                // Values are bound by name, so the order of the array does not matter to the SQL,
                // but Seq is read back by its position below.
                IDataParameter[] parameters = new[] {
                    SupportLibrary.Data.DataHelper.GetParameter("employeeId", SupportLibrary.Data.DataHelper.IntMin2inull(employeeId)),
                    SupportLibrary.Data.DataHelper.GetParameter("notificationType", notificationType),
                    SupportLibrary.Data.DataHelper.GetParameter("numberOfDaysForMsg", Convert.ToInt32(numberOfDaysForMsg)),
                    SupportLibrary.Data.DataHelper.GetParameter("sendNotifsOnWorkDays", SupportLibrary.Data.DataHelper.Bool2Int(sendNotifsOnWorkDays)),
                    SupportLibrary.Data.DataHelper.GetParameter("Seq", GeneralDbType.BigInt, 8, ParameterDirection.InputOutput, false,
                    0, 0, "employee_notif_Seq.currval", DataRowVersion.Current, -1)
                };
                // The scalar result of ExecuteScalar is ignored; the id comes only from the Seq
                // parameter after the call.
                if (transaction == null)
                {
                    dataHelper.ExecuteScalar(CommandType.Text, sql, parameters);
                }
                else
                {
                    dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters);
                }
                // Seq is the last element of the array, so it must stay last for this read to find
                // it. It is declared as Int64, so the boxed value is converted to int rather than
                // unboxed directly.
                id = Convert.ToInt32(parameters[parameters.Count() - 1].Value);
            }
            catch (DbException dbEx)
            {
                var newEx = new CouldNotSaveDataException("Saving employee_notif failed: EmployeeId=" + employeeId.ToString() + " Feilmelding:" + dbEx.Message);
                newEx.ResourceName = "CouldNotSaveProgramCargo";
                throw newEx;
            }
            Log.TraceExit(id);
            return id;
        }

        /// <summary>
        /// The WHERE clause filters on employee_id and notification_type. Only the row of that
        /// employee for the given type gets the new window and workday flag.
        /// </summary>
        public void UpdateEmployeeNotification(int employeeId, string notificationType, int? numberOfDaysForMsg, bool sendNotifsOnWorkDays, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, notificationType, numberOfDaysForMsg, sendNotifsOnWorkDays, transaction);
            // notification_type is set from the same argument that the WHERE clause matches
            // through notificationTypeKey, so the type of the row stays as it was. Two names are
            // used because each parameter name is bound once.
            string sql = "UPDATE employee_notif SET notification_type = " 
                + SupportLibrary.Data.DataHelper.GetParameterName("notificationType") + ", days_for_msgs = " 
                + SupportLibrary.Data.DataHelper.GetParameterName("numberOfDaysForMsg") + ", send_workday_notifs = "
                + SupportLibrary.Data.DataHelper.GetParameterName("sendNotifsOnWorkDays") + " WHERE employee_id = " + SupportLibrary.Data.DataHelper.GetParameterName("employeeId")
                + " AND notification_type = " + SupportLibrary.Data.DataHelper.GetParameterName("notificationTypeKey");

            try
            {
                IDataHelper dataHelper = SupportLibrary.Data.DataHelper.GetDataHelperObject();
                // Same rule as on insert: a null or negative window is stored as 0.
                if (numberOfDaysForMsg == null || numberOfDaysForMsg < 0)
                {
                    numberOfDaysForMsg = 0;
                }
                IDataParameter[] parameters = new[] {
                    SupportLibrary.Data.DataHelper.GetParameter("notificationType", notificationType),
                    SupportLibrary.Data.DataHelper.GetParameter("numberOfDaysForMsg", Convert.ToInt32(numberOfDaysForMsg)),
                    SupportLibrary.Data.DataHelper.GetParameter("sendNotifsOnWorkDays", SupportLibrary.Data.DataHelper.Bool2Int(sendNotifsOnWorkDays)),
                    SupportLibrary.Data.DataHelper.GetParameter("employeeId", SupportLibrary.Data.DataHelper.IntMin2inull(employeeId)),
                    SupportLibrary.Data.DataHelper.GetParameter("notificationTypeKey", notificationType)
                };
                // If no row matches the employee and type, nothing changes and no error is raised,
                // since the result of the call is not checked.
                if (transaction == null)
                {
                    dataHelper.ExecuteScalar(CommandType.Text, sql, parameters);
                }
                else
                {
                    dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters);
                }
            }
            catch (DbException dbEx)
            {
                var newEx = new CouldNotSaveDataException("Saving employee_notif failed: EmployeeId=" + employeeId.ToString() + " Feilmelding:" + dbEx.Message);
                newEx.ResourceName = "CouldNotSaveProgramCargo";
                throw newEx;
            }
            Log.TraceExit();
        }
    }

    /// <summary>
    /// Wraps a reader for rows with pfield_level, pfield_filter and position_id columns. The enum
    /// type is handed to the base class, and each property finds its column position in indexArray
    /// by the enum member's value.
    /// </summary>
    public class EmployeePositionPfieldFilterReader : DataReaderWrapper
    {

        #region EmployeePositionPfieldFilterReader enum

        private enum EmployeePositionPfieldFilterReaderEnum
        {
            pfield_level = 0,
            pfield_filter,
            position_id
        }
        #endregion // EmployeePositionPfieldFilterReader enum

        #region Constructor
        public EmployeePositionPfieldFilterReader(IDataReader reader)
            : base(reader, typeof(EmployeePositionPfieldFilterReaderEnum))
        {

        }
        #endregion // Constructor

        #region Propertis

        /// <summary>
        ///     pfield_level
        /// </summary>
        public int PfieldLevel
        {
            // A null level is read through Null2intZero, while PositionId below uses Null2LongMin,
            // so callers check absence differently for the two.
            get { return DataHelper.Null2intZero(dataReader[indexArray[(int)EmployeePositionPfieldFilterReaderEnum.pfield_level]]); }
        }

        /// <summary>
        ///     pfield_filter
        /// </summary>
        public string PfieldFilter
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)EmployeePositionPfieldFilterReaderEnum.pfield_filter]]); }
        }

        /// <summary>
        ///     position_id - long
        /// </summary>
        public long PositionId
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)EmployeePositionPfieldFilterReaderEnum.position_id]]); }
        }
        #endregion // Propertis


    }

    /// <summary>
    /// Wraps a reader over employee position rows. Each property reads one column through
    /// indexArray, indexed by the value of the matching enum member, and converts database nulls
    /// with a DataHelper method chosen per type.
    /// </summary>
    public class EmployeePositionReader : DataReaderWrapper
    {
        private enum EmployeePositionReaderEnum
        {
            position_id = 0, external_position_id, employee_id, company_id, department_id, card_number, access_group_id,
            salary_table_id, pfield1_id, pfield2_id, pfield3_id, pfield4_id, pfield5_id, salary_id, working_percentage,
            hourly_wage, position_start_date, position_end_date, position_category_id, can_finish_job, cost_center_id,
            position_last_change_date, position_last_changed_by, default_job_selection, cost_center_type, var_extra_default_type,
            setup_id, can_enter_qty_defects, project_setup_id, wintidoffice_access, minwintid_access, manager_employee_id, description,
            primary_position, job_choice_method, deleted, position_correlation_id, week_work_hours
        }

        public EmployeePositionReader(IDataReader reader)
            : base(reader, typeof(EmployeePositionReaderEnum))
        {

        }

        public int EmployeeId
        {
            // Ids and counts in this class go through the IntMin, LongMin or ShortMin helpers.
            // Strings use Null2EmptyString, except ExternalPositionId and CorrelationId, which use
            // Null2NullString.
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)EmployeePositionReaderEnum.employee_id]]); }
        }

        /// <summary>
        ///     position_id
        /// </summary>
        public long PositionId
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)EmployeePositionReaderEnum.position_id]]); }
        }

        /// <summary>
        ///     external_position_id
        /// </summary>
        public string ExternalPositionId
        {
            get { return DataHelper.Null2NullString(dataReader[indexArray[(int)EmployeePositionReaderEnum.external_position_id]]); }
        }

        /// <summary>
        ///     card_number
        /// </summary>
        public long CardNumber
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)EmployeePositionReaderEnum.card_number]]); }
        }

        /// <summary>
        ///     company_id
        /// </summary>
        public int CompanyId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)EmployeePositionReaderEnum.company_id]]); }
        }

        /// <summary>
        ///     department_id
        /// </summary>
        public int DepartmentId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)EmployeePositionReaderEnum.department_id]]); }
        }

        /// <summary>
        ///     access_group_id
        /// </summary>
        public int AccessGroupId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)EmployeePositionReaderEnum.access_group_id]]); }
        }

        /// <summary>
        ///     salary_table_id
        /// </summary>
        public int SalaryTableId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)EmployeePositionReaderEnum.salary_table_id]]); }
        }

        /// <summary>
        ///     cost_center_id
        /// </summary>
        public int CostCenterId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)EmployeePositionReaderEnum.cost_center_id]]); }
        }

        /// <summary>
        ///     var_extra_default_type
        /// </summary>
        public int VariableExtrasDefaultType
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)EmployeePositionReaderEnum.var_extra_default_type]]); }
        }

        /// <summary>
        ///     setup_id
        /// </summary>
        public int SetupId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)EmployeePositionReaderEnum.setup_id]]); }
        }

        /// <summary>
        ///     pfield1_id
        /// </summary>
        public string Pfield1Id
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)EmployeePositionReaderEnum.pfield1_id]]); }
        }

        /// <summary>
        ///     pfield2_id
        /// </summary>
        public string Pfield2Id
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)EmployeePositionReaderEnum.pfield2_id]]); }
        }

        /// <summary>
        ///     pfield3_id
        /// </summary>
        public string Pfield3Id
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)EmployeePositionReaderEnum.pfield3_id]]); }
        }

        /// <summary>
        ///     pfield4_id
        /// </summary>
        public string Pfield4Id
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)EmployeePositionReaderEnum.pfield4_id]]); }
        }

        /// <summary>
        ///     pfield5_id
        /// </summary>
        public string Pfield5Id
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)EmployeePositionReaderEnum.pfield5_id]]); }
        }

        /// <summary>
        ///     position_start_date
        /// </summary>
        public DateTime StartDate
        {
            // Start, end and last-change dates all go through Null2EmptyDateTime, so an open-ended
            // position_end_date comes back in that helper's form rather than as null.
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)EmployeePositionReaderEnum.position_start_date]]); }
        }

        /// <summary>
        ///     position_end_date
        /// </summary>
        public DateTime EndDate
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)EmployeePositionReaderEnum.position_end_date]]); }
        }

        /// <summary>
        ///     position_last_change_date
        /// </summary>
        public DateTime LastChangedDate
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)EmployeePositionReaderEnum.position_last_change_date]]); }
        }

        /// <summary>
        ///     position_last_changed_by
        /// </summary>
        public string LastChangedBy
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)EmployeePositionReaderEnum.position_last_changed_by]]); }
        }

        /// <summary>
        ///     salary_id
        /// </summary>
        public string SalaryId
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)EmployeePositionReaderEnum.salary_id]]); }
        }

        /// <summary>
        ///     working_percentage
        /// </summary>
        public double WorkingPercentage
        {
            // WorkingPercentage and HourlyWage use Null2doubleMin, while WeekWorkHours further
            // down uses Null2doubleZero.
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)EmployeePositionReaderEnum.working_percentage]]); }
        }

        /// <summary>
        ///     hourly_wage
        /// </summary>
        public double HourlyWage
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)EmployeePositionReaderEnum.hourly_wage]]); }
        }

        /// <summary>
        ///     can_finish_job
        /// </summary>
        public bool CanFinishJob
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)EmployeePositionReaderEnum.can_finish_job]]); }
        }

        /// <summary>
        ///     can_enter_qty_defects
        /// </summary>
        public bool CanEnterQuantyAndDefects
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)EmployeePositionReaderEnum.can_enter_qty_defects]]); }
        }

        /// <summary>
        ///     wintidoffice_access
        /// </summary>
        public bool WinTidOfficeAccess
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)EmployeePositionReaderEnum.wintidoffice_access]]); }
        }

        public int ManagerEmployeeId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)EmployeePositionReaderEnum.manager_employee_id]]); }
        }

        /// <summary>
        ///     position_category_id
        /// </summary>
        public int PositionCategoryId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)EmployeePositionReaderEnum.position_category_id]]); }
        }

        /// <summary>
        ///     default_job_selection
        /// </summary>
        public short DefaultJobSelection
        {
            get { return DataHelper.Null2ShortMin(dataReader[indexArray[(int)EmployeePositionReaderEnum.default_job_selection]]); }
        }

        /// <summary>
        ///     cost_center_type
        /// </summary>
        public short CostCenterType
        {
            get { return DataHelper.Null2ShortMin(dataReader[indexArray[(int)EmployeePositionReaderEnum.cost_center_type]]); }
        }

        /// <summary>
        ///     project_setup_id
        /// </summary>
        public int ProjectSetupId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)EmployeePositionReaderEnum.project_setup_id]]); }
        }

        public string Description
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)EmployeePositionReaderEnum.description]]); }
        }

        public bool IsPrimaryPosition
        {
            get { return DataHelper.Int2bool(dataReader[(indexArray[(int)EmployeePositionReaderEnum.primary_position])]); }
        }

        public double WeekWorkHours
        {
            get { return DataHelper.Null2doubleZero(dataReader[indexArray[(int)EmployeePositionReaderEnum.week_work_hours]]); }
        }

        public PositionJobChoiceMethodEnum JobChoiceMethod
        {
            // Cast straight to the enum with no null helper. Unboxing only succeeds when the boxed
            // value has the enum's underlying type, so a DBNull or another numeric type throws
            // InvalidCastException.
            get { return (PositionJobChoiceMethodEnum)dataReader[indexArray[(int)EmployeePositionReaderEnum.job_choice_method]]; }
        }

        public bool IsDeleted
        {
            // The deleted flag goes through Int2bool like the other flag columns of this reader.
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)EmployeePositionReaderEnum.deleted]]); }
        }


        public string CorrelationId
        {
            get { return DataHelper.Null2NullString(dataReader[indexArray[(int)EmployeePositionReaderEnum.position_correlation_id]]); }
        }
    }


}
