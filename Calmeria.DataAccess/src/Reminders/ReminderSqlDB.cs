/*
 * Runs the queries that pick who receives deadline email reminders and which period intervals each
 * deadline setup uses. Each method builds a SQL statement whose placeholders come from
 * DataHelper.GetParameterName and binds values through a matching parameter list. It runs the
 * statement with or without the supplied transaction and maps reader columns by ordinal into cargo
 * objects. The reader is closed in a finally block whether the mapping succeeds or throws. Methods
 * share no state beyond the static trace logger, so they can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Calmeria.Cargo;
using Calmeria.Cargo.Reminders;
using Dapper;

using SupportLibrary.Data;
using SupportLibrary.Logging;

namespace Calmeria.DataAccess.Reminders;

public class ReminderSqlDB : AbstractDataAccess
{
    /// <summary>
    /// A single logger for the class, shared by every instance.
    /// </summary>
    private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(ReminderSqlDB));

    /// <summary>
    /// Only traces entry and exit. Each method obtains its own data helper when it is called.
    /// </summary>
    public ReminderSqlDB()
    {
        Log.TraceEntry();
        Log.TraceExit();
    }

    /// <summary>
    /// Returns one entry per result row for users that have an email address, a password record
    /// that is not blocked, and an application setup with the manager deadline reminder
    /// notification enabled.
    /// </summary>
    public List<BrukerEmailInfoCargo> ListBrukersForEmailReminders(ITransactionHelper transaction)
    {
        Log.TraceEntry(transaction);
        var dataHelper = DataHelper.GetDataHelperObject();
        IDataReader reader = null;

        List<BrukerEmailInfoCargo> bruker = new List<BrukerEmailInfoCargo>();
        // Only placeholder names are interpolated into the text, and the values are bound through
        // the parameter list below under the same names. There is no DISTINCT, so a user with
        // several matching user_settings or passordinfo rows appears more than once.
        string stmt = $@"
        SELECT b.bruker_id, b.epostadresse, COALESCE(us.language_code, ao.spraakkode, {DataHelper.GetParameterName("LOCATIONCODE_English")}) FROM bruker b
        INNER JOIN passordinfo pi ON b.bruker_id = pi.bruker_id AND (pi.Sperret IS NULL OR pi.Sperret <> 1) AND b.epostadresse IS NOT NULL
        LEFT JOIN user_settings us ON us.manager_id = b.bruker_id
        INNER JOIN ApplikasjonOppsett ao ON ao.OppsettId = b.ApplikasjonsOppsettId
		INNER JOIN ApplikasjonOppsett_Notif aon ON ao.OppsettId = aon.setup_id AND aon.notification_type = {DataHelper.GetParameterName("ManagerDeadlineEmailReminder")} AND aon.enabled = 1
        ";

        try
        {
            // The en-gb value is the last COALESCE fallback, used when neither user_settings nor
            // the setup's spraakkode supplies a language code.
            List<IDataParameter> parameters = new List<IDataParameter>()
            {
                DataHelper.GetParameter("LOCATIONCODE_English", "en-gb"),
                DataHelper.GetParameter("ManagerDeadlineEmailReminder", (short)NotificationTypeEnum.ManagerDeadlineEmailReminder),
            };
            // A null transaction runs the query on its own. Otherwise it runs inside the caller's
            // transaction, which this method never commits or rolls back.
            reader = transaction == null
                ? dataHelper.ExecuteReader(CommandType.Text, stmt, parameters.ToArray())
                : dataHelper.ExecuteReader(transaction, CommandType.Text, stmt, parameters.ToArray());

            // Columns are read by ordinal and must stay in SELECT order: user id, email, then
            // language code. The user id is kept as a string.
            while (reader.Read())
            {
                var brukerId = DataHelper.Null2EmptyString(reader[0]);
                var eMail = DataHelper.Null2EmptyString(reader[1]);
                var languageCode = DataHelper.Null2EmptyString(reader[2]);

                bruker.Add(new BrukerEmailInfoCargo(brukerId, eMail, languageCode));
            }

            Log.TraceExit(bruker);
            return bruker;
        }
        finally
        {
            // The null check covers an exception thrown before ExecuteReader returned a reader.
            if (reader != null)
            {
                reader.Close();
            }
        }
    }

    /// <summary>
    /// Finds employee positions whose date range overlaps the given interval and whose employee has
    /// an email, an unblocked password record and a setup with the employee deadline reminder
    /// enabled. Deleted positions are skipped.
    /// </summary>
    public List<PositionReminderInfoCargo> ListPositionsForEmailRemindersInDateInterval(DateTime intervalStart, DateTime intervalEnd,
        ITransactionHelper transaction)
    {
        Log.TraceEntry(intervalStart, intervalEnd, transaction);
        var dataHelper = DataHelper.GetDataHelperObject();
        IDataReader reader = null;

        List<PositionReminderInfoCargo> positions = new List<PositionReminderInfoCargo>();
        // A position counts if it starts on or before intervalEnd and either has no end or ends on
        // or after intervalStart. For an interval from day 10 to day 20, a position starting on
        // day 15 with no end is included, while positions ending on day 9 or starting on day 21
        // are not. DISTINCT collapses join duplicates only when all four selected values match.
        string stmt = $@"
        SELECT distinct ep.employee_id, ep.position_id, e.email, COALESCE(us.language_code, ao.spraakkode, {DataHelper.GetParameterName("LOCATIONCODE_English")}) FROM employee_position ep
        INNER JOIN employee e ON e.employee_id = ep.employee_id AND e.email IS NOT NULL AND ep.position_start_date <= {DataHelper.GetParameterName("intervalEnd")}
            AND (ep.position_end_date IS NULL OR ep.position_end_date >= {DataHelper.GetParameterName("intervalStart")})
        INNER JOIN passordinfo pi ON pi.ansatt_nr = ep.employee_id AND (pi.Sperret IS NULL OR pi.Sperret <> 1)
        LEFT JOIN user_settings us ON us.employee_id = ep.employee_id
        INNER JOIN ApplikasjonOppsett ao ON ao.OppsettId = ep.setup_id
		INNER JOIN ApplikasjonOppsett_Notif aon ON ao.OppsettId = aon.setup_id AND aon.notification_type = {DataHelper.GetParameterName("EmployeeDeadlineEmailReminder")} AND aon.enabled = 1
        WHERE ep.deleted = 0
        ";

        try
        {
            // Both interval bounds pass through DataHelper.DateTime2dbDateTimeFormat before they
            // are bound.
            List<IDataParameter> parameters = new List<IDataParameter>()
            {
                DataHelper.GetParameter("LOCATIONCODE_English", "en-gb"),
                DataHelper.GetParameter("intervalEnd", DataHelper.DateTime2dbDateTimeFormat(intervalEnd)),
                DataHelper.GetParameter("intervalStart", DataHelper.DateTime2dbDateTimeFormat(intervalStart)),
                DataHelper.GetParameter("EmployeeDeadlineEmailReminder", (short)NotificationTypeEnum.EmployeeDeadlineEmailReminder),
            };
            reader = transaction == null
                ? dataHelper.ExecuteReader(CommandType.Text, stmt, parameters.ToArray())
                : dataHelper.ExecuteReader(transaction, CommandType.Text, stmt, parameters.ToArray());

            while (reader.Read())
            {
                // employee_id is read as an int, while position_id is read as a long.
                var employeeId = DataHelper.Null2IntMin(reader[0]);
                var positionId = DataHelper.Null2LongMin(reader[1]);
                var eMail = DataHelper.Null2EmptyString(reader[2]);
                var languageCode = DataHelper.Null2EmptyString(reader[3]);

                positions.Add(new PositionReminderInfoCargo(employeeId, positionId, eMail, languageCode));
            }

            Log.TraceExit(positions);
            return positions;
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
    /// Groups the periods of every deadline setup of the given type by setup_id. Each key maps to
    /// (period name, interval) pairs taken from periode rows whose period type matches the setup's
    /// period_setup_id. Because of the inner join, setups without matching periods are absent from
    /// the result.
    /// </summary>
    public Dictionary<int, List<KeyValuePair<string?, SupportLibrary.SupportLib.DateTimeInterval>>> ListPeriodDataForMatchingDeadlineSetupsUsingPeriods(Cargo.DeadlineType type, ITransactionHelper transaction)
    {
        Log.TraceEntry(type, transaction);
        var dataHelper = DataHelper.GetDataHelperObject();
        IDataReader reader = null;

        Dictionary<int, List<KeyValuePair<string?, SupportLibrary.SupportLib.DateTimeInterval>>> items = new Dictionary<int, List<KeyValuePair<string?, SupportLibrary.SupportLib.DateTimeInterval>>>();
        string stmt = $@"
        SELECT dst.setup_id, p.periode_start_dato, p.periode_slutt_dato, p.periode_navn FROM deadline_setups_type dst
        INNER JOIN periode p ON p.periode_type_nr = dst.period_setup_id AND dst.deadline_type = {DataHelper.GetParameterName("type")}
        ";

        try
        {
            // The deadline type is bound as its int value.
            List<IDataParameter> parameters = new List<IDataParameter>()
            {
                DataHelper.GetParameter("type", (int)type),
            };
            reader = transaction == null
                ? dataHelper.ExecuteReader(CommandType.Text, stmt, parameters.ToArray())
                : dataHelper.ExecuteReader(transaction, CommandType.Text, stmt, parameters.ToArray());

            while (reader.Read())
            {
                int setupId = DataHelper.Null2IntMin(reader[0]);
                var startDate = DataHelper.Null2EmptyDateTime(reader[1]);
                var endDate = DataHelper.Null2EmptyDateTime(reader[2]);
                // The period name goes through Null2NullString, and the string? key type of the
                // pair leaves room for a missing name.
                var periodName = DataHelper.Null2NullString(reader[3]);
                // The first row for a setup creates its list, and later rows append to it. The
                // query has no ORDER BY, so the order of periods within a list is whatever the
                // database returns.
                if (!items.ContainsKey(setupId))
                {
                    items.Add(setupId, new List<KeyValuePair<string?, SupportLibrary.SupportLib.DateTimeInterval>>());
                }
                // Intervals are built with isOpenEnded false, so the stored start and end times are
                // kept as they are.
                items[setupId].Add(new KeyValuePair<string?, SupportLibrary.SupportLib.DateTimeInterval>(periodName, new SupportLibrary.SupportLib.DateTimeInterval(startDate, endDate, isOpenEnded: false)));
            }

            Log.TraceExit(items);
            return items;
        }
        finally
        {
            if (reader != null)
            {
                reader.Close();
            }
        }
    }
}
