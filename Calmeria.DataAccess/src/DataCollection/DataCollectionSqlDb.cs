/*
 * Reads and writes the DataCollection service's tables: terminals, registration-type block
 * layouts, streams, a queue of text commands, a status row and outgoing Utdata lines. Most methods
 * get a data helper from DataHelper.GetDataHelperObject and build SQL with placeholders from
 * DataHelper.GetParameterName. They then pick the standalone or the transactional
 * ExecuteReader/ExecuteNonQuery overload by whether transaction is null, while HeartBeatPulse goes
 * through Dapper and hands the transaction to DapperHelper.Execute. Reading methods map rows
 * through a matching reader class into cargo objects and close the reader in a finally block.
 * Commands form a queue: SendCommand inserts, GetNextCommand reads the oldest and DeleteCommand
 * removes it by received time, user and host. SaveStatus and HeartBeatPulse update
 * DataCollectionStatus without a WHERE clause, so they only change something once AddStatus has
 * created a row.
 */
using Dapper;
using log4net;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo.DataCollection;
using Calmeria.Cargo.Felles;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Shared;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;

namespace Calmeria.DataAccess.DataCollection;

/// <summary>
/// Handles SQL commands for the DataCollection service
/// </summary>
[Log]
public class DataCollectionSqlDb : AbstractDataAccess
{

    #region Terminal
    /// <summary>
    /// Builds one BCommRegistrationType from the block rows stored for a registration type. The
    /// inner join means a type with no st_blokker rows yields no rows at all, and the method then
    /// returns null rather than an empty type. The join matches on stempling_type only, so blocks
    /// stored under any terminal_adresse count, including those
    /// NewRegistrationTypeStringConfiguration writes.
    /// </summary>
    public BCommRegistrationType GetRegistrationTypeStringConfiguration(BCommRegistrationTypeEnum type, ITransactionHelper transaction)
    {
        IDataHelper dh = DataHelper.GetDataHelperObject();
        IDataReader reader = null;
        BCommRegistrationType returnObj;

        // The key is the enum member's name from type.ToString(), the same form
        // NewRegistrationTypeStringConfiguration stores, so renaming an enum member stops it
        // matching rows already saved. Ordering by st_blokker_fra_pos hands the blocks over in
        // position order, for example 0, 8, 14.
        string query = $"select stemplingstype.stempling_type, stempling_type_navn, st_blokker_navn, st_blokker_fra_pos, st_blokker_lengde, st_blokker_type, st_blokker_fyll, st_blokker_justering" +
                       $" from stemplingstype" +
                       $" join st_blokker on stemplingstype.stempling_type = st_blokker.stempling_type" +
                       $" where stemplingstype.stempling_type = {DataHelper.GetParameterName("type")}" +
                       $" order by st_blokker_fra_pos";

        try
        {
            IDataParameter[] coll = new IDataParameter[] {
                DataHelper.GetParameter ("type",  type.ToString ())
            };

            //Execute the command
            if (transaction == null)
                reader = dh.ExecuteReader(CommandType.Text, query, coll);
            else
                reader = dh.ExecuteReader(transaction, CommandType.Text, query, coll);

            //iterate it and return a list with results
            BCommRegistrationType _deviceType = null;
            // The first row creates the type object, and every row, the first included, then adds
            // its block; without the flag the type would be recreated on each row and lose the
            // blocks already added.
            bool first = true;
            // The wrapper is built once and reads whatever row reader is currently on, so its
            // properties are only meaningful after Read() has returned true.
            BCommRegistrationTypeReader registrationTypeReader = new BCommRegistrationTypeReader(reader);
            while (reader.Read())
            {
                if (first)
                {
                    _deviceType = new BCommRegistrationType(registrationTypeReader.RegistrationType);
                    first = false;
                }

                BCommRegistrationBlock block = new BCommRegistrationBlock(
                    registrationTypeReader.BlockName,
                    registrationTypeReader.BlockDataType,
                    registrationTypeReader.Alignment,
                    registrationTypeReader.Start,
                    registrationTypeReader.Length,
                    registrationTypeReader.FillChar);

                _deviceType[registrationTypeReader.BlockName] = block;
            }

            // Still null here when the query returned no rows.
            returnObj = _deviceType;
        }
        finally
        {
            // Closing in finally releases the reader even when Read or a block constructor throws;
            // the exception then propagates and returnObj is never returned.
            if (reader != null)
                reader.Close();
        }
        return returnObj;
    }

    /// <summary>
    /// List all terminals
    /// </summary>
    /// <returns>Dictionary<string, TerminalCargo> list of terminals. Key is adress</returns>
    public Dictionary<string, TerminalCargo> ListTerminals(ITransactionHelper transaction)
    {
        IDataHelper dh = DataHelper.GetDataHelperObject();
        IDataReader reader = null;
        // Keyed by address. Dictionary.Add throws ArgumentException if two rows share an address
        // and ArgumentNullException if an address is null, which aborts the whole listing after
        // the reader is closed.
        Dictionary<string, TerminalCargo> returnObj = new Dictionary<string, TerminalCargo>();

        string query =
            $"SELECT * FROM Terminal " +
            $"WHERE terminal_adresse <> {DataHelper.GetParameterName("TERMINAL_ID")} "; //Exclude BCOMM demo terminal


        try
        {
            List<IDataParameter> paramColl = new List<IDataParameter>();
            // The same excluded address is used by DeleteTerminals and is the terminal_adresse
            // that NewRegistrationTypeStringConfiguration stores on every block.
            paramColl.Add(DataHelper.GetParameter("TERMINAL_ID", "XX"));

            //Execute the command
            if (transaction == null)
                reader = dh.ExecuteReader(CommandType.Text, query, paramColl.ToArray());
            else
                reader = dh.ExecuteReader(transaction, CommandType.Text, query, paramColl.ToArray());

            //iterate it and return a list with results
            TerminalReader terminalReader = new TerminalReader(reader);
            while (reader.Read())
            {
                TerminalCargo cargo = new TerminalCargo(
                    terminalReader.Address,
                    terminalReader.Position,
                    terminalReader.Type,
                    terminalReader.StreamNumber,
                    terminalReader.Active,
                    terminalReader.OfflineForRepairs,
                    terminalReader.IsCompatibleMode
                    );
                returnObj.Add(cargo.Address, cargo);
            }
        }
        finally
        {
            if (reader != null)
                reader.Close();
        }
        // An empty table, or one holding only the excluded terminal, gives an empty dictionary,
        // not null.
        return returnObj;
    }

    /// <summary>
    /// Remove all terminals
    /// </summary>
    public void DeleteTerminals(ITransactionHelper transaction)
    {
        IDataHelper dh = DataHelper.GetDataHelperObject();

        List<IDataParameter> paramColl = new List<IDataParameter>();
        paramColl.Add(DataHelper.GetParameter("TERMINAL_ID", "XX"));

        // Every other terminal row is removed, whatever its active or repair state.
        string sql =
            $"delete from terminal " +
            $"where terminal_adresse <> {DataHelper.GetParameterName("TERMINAL_ID")}"; //Exclude BCOMM demo terminal

        if (transaction == null)
            dh.ExecuteNonQuery(CommandType.Text, sql, paramColl.ToArray());
        else
            dh.ExecuteNonQuery(transaction, CommandType.Text, sql, paramColl.ToArray());
    }


    /// <summary>
    /// Save terminal in DB
    /// </summary>
    public void SaveTerminal(TerminalCargo terminal, ITransactionHelper transaction)
    {
        IDataHelper dh = DataHelper.GetDataHelperObject();

        // The INSERT below writes terminal_rele_status as a constant 0, and no method in this
        // class changes that column afterwards. Nothing here checks whether the address already
        // exists, so saving the same terminal twice is left to the table's own constraints.
        IDataParameter[] paramColl = new IDataParameter[] {
            //terminal
            DataHelper.GetParameter ("Address", DataHelper.EmptyString2Null (terminal.Address)),
            DataHelper.GetParameter("Position", DataHelper.EmptyString2Null (terminal.Position)),
            DataHelper.GetParameter("Type", DataHelper.EmptyString2Null (terminal.Type)),
            DataHelper.GetParameter("Active", DataHelper.Bool2Int(terminal.Active)),
            DataHelper.GetParameter("OfflineForRepairs", DataHelper.Bool2Int(terminal.OfflineForRepairs)),
            DataHelper.GetParameter("StreamNumber", DataHelper.IntMin2inull (terminal.StreamNumber)),
            DataHelper.GetParameter("IsCompatibleMode", DataHelper.Bool2Int (terminal.IsCompatibleMode))
        };

        //Set terminal value
        string sql =
            $"INSERT INTO Terminal (terminal_adresse, terminal_plassering, terminal_type, terminal_aktiv, terminal_rele_status, terminal_til_reparasjon, stream_nr, kompatibel_modus) " +
            $"VALUES ({DataHelper.GetParameterName("Address")}, {DataHelper.GetParameterName("Position")}, {DataHelper.GetParameterName("Type")}, {DataHelper.GetParameterName("Active")}, 0, " +
            $"{DataHelper.GetParameterName("OfflineForRepairs")}, {DataHelper.GetParameterName("StreamNumber")}, {DataHelper.GetParameterName("IsCompatibleMode")})";

        if (transaction == null)
            dh.ExecuteNonQuery(CommandType.Text, sql, paramColl);
        else
            dh.ExecuteNonQuery(transaction, CommandType.Text, sql, paramColl);
    }



    #endregion

    #region Streams

    /// <summary>
    /// Deletes an Stream record from database.
    /// </summary>
    /// <param name="streamNumber">Stream that will be removed</param>
    /// <param name="transaction">DB Transaction</param>
    public void DeleteStream(Int32 streamNumber, ITransactionHelper transaction)
    {
        // Deletes by StreamNumber only; a number with no row deletes nothing and no error is
        // raised here.
        IDataHelper dh = DataHelper.GetDataHelperObject();

        IDataParameter[] paramColl = new IDataParameter[] {
            DataHelper.GetParameter("streamNumber", streamNumber)
        };

        string sql =
            $"DELETE FROM STREAMS" +
            $" WHERE StreamNumber = {DataHelper.GetParameterName("streamNumber")}";

        if (transaction == null)
            dh.ExecuteNonQuery(CommandType.Text, sql, paramColl);
        else
            dh.ExecuteNonQuery(transaction, CommandType.Text, sql, paramColl);
    }

    /// <summary>
    /// Gets a list of streams in the database
    /// </summary>
    /// <returns>Dictionary of StreamCargo. Key is StreamCargo.Number</returns>
    public Dictionary<Int32, StreamCargo> ListStreams(ITransactionHelper transaction)
    {
        IDataHelper dh = DataHelper.GetDataHelperObject();
        IDataReader reader = null;
        // Keyed by stream number; a repeated StreamNumber in the table makes Dictionary.Add throw
        // and ends the listing.
        Dictionary<Int32, StreamCargo> returnList = new Dictionary<Int32, StreamCargo>();

        string query = $"SELECT * FROM STREAMS";

        try
        {
            //Execute the command
            if (transaction == null)
                reader = dh.ExecuteReader(CommandType.Text, query);
            else
                reader = dh.ExecuteReader(transaction, CommandType.Text, query);

            //iterate it and return a list with results
            StreamReader streamReader = new StreamReader(reader);
            while (reader.Read())
            {
                StreamCargo cargo = new StreamCargo(
                    streamReader.StreamNumber,
                    streamReader.IsRunning,
                    streamReader.Updated,
                    streamReader.BookingsSinceStreamStart,
                    streamReader.AvgBookinTimeMS,
                    streamReader.MaxBookingTimeMS
                    );
                returnList.Add(cargo.Number, cargo);
            }
        }
        finally
        {
            if (reader != null)
                reader.Close();
        }

        // An empty STREAMS table gives an empty dictionary, not null.
        return returnList;
    }

    /// <summary>
    /// Adds a new Stream to the database
    /// </summary>
    /// <param name="newStream"> -cargo that is to be entered into the database </param>
    /// <param name="transaction"> -transaction that is to be used</param>
    public void AddStream(StreamCargo newStream, ITransactionHelper transaction)
    {
        IDataHelper dh = DataHelper.GetDataHelperObject();

        // The boolean goes through Bool2Int and the timestamp through DateTime2dbDateTimeFormat,
        // the same conversions UpdateStream applies, so both writers store these fields in one
        // form.
        IDataParameter[] paramColl = new IDataParameter[] {
            DataHelper.GetParameter("Number", newStream.Number),
            DataHelper.GetParameter("IsRunning", DataHelper.Bool2Int(newStream.IsRunning)),
            DataHelper.GetParameter("LastStatusChange", DataHelper.DateTime2dbDateTimeFormat(newStream.LastStatusChange)),
            DataHelper.GetParameter("RegistrationCount", newStream.RegistrationCount),
            DataHelper.GetParameter("RegistrationAverageProcessingtime", newStream.RegistrationAverageProcessingtime),
            DataHelper.GetParameter("RegistrationMaxProcessingTime", newStream.RegistrationMaxProcessingTime)
        };

        // No column list is given, so the six values fill the STREAMS columns by position. Adding,
        // removing or reordering a column in the table breaks this insert even though the code
        // does not change.
        string sql =
            $"INSERT INTO STREAMS " +
            $"VALUES ({DataHelper.GetParameterName("Number")},{DataHelper.GetParameterName("IsRunning")}," +
            $"{DataHelper.GetParameterName("LastStatusChange")},{DataHelper.GetParameterName("RegistrationCount")},{DataHelper.GetParameterName("RegistrationAverageProcessingtime")}," +
            $"{DataHelper.GetParameterName("RegistrationMaxProcessingTime")})";

        if (transaction == null)
            dh.ExecuteNonQuery(CommandType.Text, sql, paramColl);
        else
            dh.ExecuteNonQuery(transaction, CommandType.Text, sql, paramColl);
    }

    /// <summary>
    /// Updates a Stream in the database
    /// </summary>
    /// <param name="updatedStream">-cargo that is to be updated</param>
    /// <param name="transaction">-transaction that is to be used</param>
    public void UpdateStream(StreamCargo updatedStream, ITransactionHelper transaction)
    {
        IDataHelper dh = DataHelper.GetDataHelperObject();

        IDataParameter[] paramColl = new IDataParameter[] {
            DataHelper.GetParameter("IsRunning", DataHelper.Bool2Int(updatedStream.IsRunning)),
            DataHelper.GetParameter("LastStatusChange", DataHelper.DateTime2dbDateTimeFormat(updatedStream.LastStatusChange)),
            DataHelper.GetParameter("RegistrationCount", updatedStream.RegistrationCount),
            DataHelper.GetParameter("RegistrationAverageProcessingtime", updatedStream.RegistrationAverageProcessingtime),
            DataHelper.GetParameter("RegistrationMaxProcessingTime", updatedStream.RegistrationMaxProcessingTime),
            DataHelper.GetParameter("Number", updatedStream.Number)
        };

        // Maps cargo fields onto columns: IsRunning to Status, LastStatusChange to Updated,
        // RegistrationCount to BookingsSinceStreamStart, and the two timing values to
        // AvgBookingTimeMS and MaxBookingTimeMS. A stream number without a row updates nothing and
        // inserts nothing, so the stream must first exist through AddStream.
        string sql =
            $"UPDATE STREAMS " +
            $"SET Status = {DataHelper.GetParameterName("IsRunning")}, Updated = {DataHelper.GetParameterName("LastStatusChange")}, " +
            $"BookingsSinceStreamStart = {DataHelper.GetParameterName("RegistrationCount")}, AvgBookingTimeMS = {DataHelper.GetParameterName("RegistrationAverageProcessingtime")}," +
            $" MaxBookingTimeMS = {DataHelper.GetParameterName("RegistrationMaxProcessingTime")}" +
            $" WHERE StreamNumber = {DataHelper.GetParameterName("Number")}";

        if (transaction == null)
            dh.ExecuteNonQuery(CommandType.Text, sql, paramColl);
        else
            dh.ExecuteNonQuery(transaction, CommandType.Text, sql, paramColl);
    }
    #endregion

    #region Commands

    /// <summary>
    /// Sends a command to DataCollectiong
    /// </summary>
    /// <param name="command">Command object</param>
    /// <param name="transaction">SQL transaction</param>
    public void SendCommand(DataCollectionCommandCargo command, ITransactionHelper transaction)
    {
        IDataHelper dh = DataHelper.GetDataHelperObject();

        IDataParameter[] paramColl = new IDataParameter[] {
            DataHelper.GetParameter("UserName", command.UserName),
            DataHelper.GetParameter("HostName", command.HostName),
            DataHelper.GetParameter("CommandLine", command.CommandLine)
        };

        // Only user, host and command text are written and no Received value is supplied, so
        // whatever the table stores in Received decides both GetNextCommand's queue order and
        // whether DeleteCommand later finds the row.
        string sql =
            $"INSERT INTO DataCollectionCommands (Username, Hostname, Command) " +
            $"VALUES ({DataHelper.GetParameterName("UserName")},{DataHelper.GetParameterName("HostName")},{DataHelper.GetParameterName("CommandLine")})";

        if (transaction == null)
            dh.ExecuteNonQuery(CommandType.Text, sql, paramColl);
        else
            dh.ExecuteNonQuery(transaction, CommandType.Text, sql, paramColl);
    }

    /// <summary>
    /// Gets the next command from the DataCollectionCommands-table
    /// </summary>
    /// <param name="transaction">SQL transaction</param>
    /// <returns>The next command in the queue</returns>
    public DataCollectionCommandCargo GetNextCommand(ITransactionHelper transaction)
    {
        IDataHelper dh = DataHelper.GetDataHelperObject();
        IDataReader reader = null;
        // Remains null when the queue is empty; that null is the only signal that there is nothing
        // to process.
        DataCollectionCommandCargo command = null;

        // The subquery picks the smallest Received, so only the oldest command or commands match.
        // On an empty table MIN yields NULL, the equality matches no row and the method returns
        // null. When several commands share that timestamp, the ORDER BY cannot separate them and
        // which comes first is up to the database.
        string query = $"SELECT * FROM DataCollectionCommands where received = (SELECT MIN(Received) FROM DataCollectionCommands) ORDER BY Received asc";

        try
        {
            //Execute the command
            if (transaction == null)
                reader = dh.ExecuteReader(CommandType.Text, query);
            else
                reader = dh.ExecuteReader(transaction, CommandType.Text, query);

            //iterate it and return a list with results
            DataCollectionCommandReader commandReader = new DataCollectionCommandReader(reader);
            // Only the first row is read; other rows with the same Received stay queued and come
            // back on later calls once DeleteCommand has removed this one.
            if (reader.Read())
            {
                command = new DataCollectionCommandCargo(
                    commandReader.UserName,
                    commandReader.HostName,
                    commandReader.Received,
                    commandReader.CommandLine
                    );
            }
        }
        finally
        {
            if (reader != null)
                reader.Close();
        }
        return command;
    }

    /// <summary>
    /// Deletes a command from the DataCollectionCommands-table
    /// </summary>
    /// <param name="command">Command object</param>
    /// <param name="transaction">SQL transaction</param>
    public void DeleteCommand(DataCollectionCommandCargo command, ITransactionHelper transaction)
    {
        IDataHelper dh = DataHelper.GetDataHelperObject();

        IDataParameter[] paramColl = new IDataParameter[] {
            DataHelper.GetParameter("ReceivedDate", command.ReceivedDate),
            DataHelper.GetParameter("UserName", command.UserName),DataHelper.GetParameter("HostName", command.HostName)
        };

        // Rows are matched on received time, user name and host name, not on the command text. Two
        // queued commands with identical values in those three columns are therefore deleted
        // together, and any difference between ReceivedDate and the stored Received makes the
        // match fail so nothing is deleted.
        string sql =
            $"DELETE FROM DataCollectionCommands WHERE Received = {DataHelper.GetParameterName("ReceivedDate")} " +
            $"AND Username = {DataHelper.GetParameterName("UserName")} AND Hostname = {DataHelper.GetParameterName("HostName")}";

        if (transaction == null)
            dh.ExecuteNonQuery(CommandType.Text, sql, paramColl);
        else
            dh.ExecuteNonQuery(transaction, CommandType.Text, sql, paramColl);
    }

    /// <summary>
    /// Deletes all commands from the DataCollectionCommands-table
    /// </summary>
    /// <param name="transaction">SQL transaction</param>
    public void DeleteAllCommands(ITransactionHelper transaction)
    {
        IDataHelper dh = DataHelper.GetDataHelperObject();

        // Empties the whole queue with no WHERE clause; commands sent but not yet read are removed
        // as well.
        string sql = $"DELETE FROM DataCollectionCommands";

        if (transaction == null)
            dh.ExecuteNonQuery(CommandType.Text, sql);
        else
            dh.ExecuteNonQuery(transaction, CommandType.Text, sql);
    }

    #endregion


    /// <summary>
    /// Gets the status of the DataCollection service
    /// </summary>
    /// <param name="transaction">SQL transaction</param>
    /// <returns>Current status of the service in the DataCollectionStatus-table</returns>
    public DataCollectionStatusCargo GetStatus(ITransactionHelper transaction)
    {
        IDataHelper dh = DataHelper.GetDataHelperObject();
        IDataReader reader = null;
        DataCollectionStatusCargo cargo;

        string query = $"SELECT * FROM DataCollectionStatus";

        try
        {
            //Execute the command
            if (transaction == null)
                reader = dh.ExecuteReader(CommandType.Text, query);
            else
                reader = dh.ExecuteReader(transaction, CommandType.Text, query);

            // Only the first row is read into the cargo; any further rows are ignored.
            if (reader.Read())
            {
                // Built only after Read succeeded, so the wrapper is positioned on that row.
                DataCollectionStatusReader statusReader = new DataCollectionStatusReader(reader);
                cargo = new DataCollectionStatusCargo()
                {
                    Heartbeat = statusReader.Heartbeat,
                    HeartbeatInterval = statusReader.HeartbeatInterval,
                    LastUpdated = statusReader.LastUpdated,
                    Status = statusReader.Status,
                    BcommHeartbeat = statusReader.BcommHeartbeat
                };
            }
            else
            {
                // With no status row, a fallback cargo reports NoAccess, an interval of 60 and the
                // value from DATETIME_MINVALUE_FOR_WINTID for both heartbeat and last update.
                // BcommHeartbeat is not set and keeps the cargo's default.
                cargo = new DataCollectionStatusCargo()
                {
                    Heartbeat = PublicConstants.DATETIME_MINVALUE_FOR_WINTID(),
                    HeartbeatInterval = 60,
                    LastUpdated = PublicConstants.DATETIME_MINVALUE_FOR_WINTID(),
                    Status = ServiceStatusEnum.NoAccess,
                };
            }

        }
        finally
        {
            if (reader != null)
                reader.Close();
        }

        return cargo;
    }

    /// <summary>
    /// Saves the service status
    /// </summary>
    /// <param name="status">Created/Updated from UI or Service, New status</param>
    /// <param name="transaction">SQL transaction</param>
    public void SaveStatus(DataCollectionStatusCargo status, ITransactionHelper transaction)
    {
        IDataHelper dh = DataHelper.GetDataHelperObject();

        // Status is stored by its enum name from ToString. Heartbeat is not taken from the cargo
        // but set to the current local time, so every save of the status also refreshes the
        // heartbeat.
        IDataParameter[] paramColl = new IDataParameter[] {
            DataHelper.GetParameter("LastUpdated", status.LastUpdated),
            DataHelper.GetParameter("Status", status.Status.ToString()),
            DataHelper.GetParameter("Now", DataHelper.DateTime2dbDateTimeFormat(DateTime.Now)),
            DataHelper.GetParameter("HeartbeatInterval", status.HeartbeatInterval),
            DataHelper.GetParameter("BcommHeartbeat", DataHelper.EmptyNullableDateTime2DbNull(status.BcommHeartbeat))
        };

        // There is no WHERE clause: every row in DataCollectionStatus is overwritten. If the table
        // is empty, nothing is stored and no error is raised, so AddStatus must have created the
        // row first.
        string sql =
            $"UPDATE DataCollectionStatus " +
            $"set LastUpdated = {DataHelper.GetParameterName("LastUpdated")}, Status = {DataHelper.GetParameterName("Status")}, Heartbeat = {DataHelper.GetParameterName("Now")}, HeartbeatInterval = {DataHelper.GetParameterName("HeartbeatInterval")}, " +
            $"bcomm_heartbeat = {DataHelper.GetParameterName("BcommHeartbeat")}";

        if (transaction == null)
            dh.ExecuteNonQuery(CommandType.Text, sql, paramColl);
        else
            dh.ExecuteNonQuery(transaction, CommandType.Text, sql, paramColl);
    }

    /// <summary>
    /// Oppdater heartbeat for DataCollection Service
    /// </summary>
    public void HeartBeatPulse(ITransactionHelper transaction, DateTime? bcommHeartbeat = null)
    {
        // The bcomm_heartbeat assignment is appended only when a value is given. With null, the
        // statement sets heartbeat alone and leaves bcomm_heartbeat as it was; with a value, it
        // sets both columns. Like SaveStatus it has no WHERE clause and touches every status row.
        var sql = $"UPDATE DataCollectionStatus SET heartbeat = {DataHelper.GetParameterName("heartbeat")}{(bcommHeartbeat.HasValue ? $", bcomm_heartbeat = {DataHelper.GetParameterName("bcomm_heartbeat")}" : "")}";
        // Dapper's DynamicParameters replaces the IDataParameter arrays used elsewhere. Names come
        // from GetParameterName, the same call that produced the placeholders in sql, so the two
        // spellings agree.
        var parms = new DynamicParameters();
        parms.Add(DataHelper.GetParameterName("heartbeat"), DateTime.Now); //Dapper needs DateTime, not ISO formatted datetime
        if (bcommHeartbeat.HasValue)
        {
            // Added only in the branch where the SQL contains the matching placeholder, which
            // keeps the parameter set and the statement in step.
            parms.Add(DataHelper.GetParameterName("bcomm_heartbeat"), bcommHeartbeat.Value);
        }
        DapperHelper.Execute(sql, parms, transaction);
    }

    /// <summary>
    /// Saves the service status
    /// </summary>
    /// <param name="status">Created/Updated from UI or Service, New status</param>
    /// <param name="transaction">SQL transaction</param>
    public void AddStatus(DataCollectionStatusCargo status, ITransactionHelper transaction)
    {
        IDataHelper dh = DataHelper.GetDataHelperObject();

        // Heartbeat starts at the current time, formatted by DateTime2dbDateTimeFormat as
        // SaveStatus does.
        IDataParameter[] paramColl = new IDataParameter[] {
            DataHelper.GetParameter("LastUpdated", status.LastUpdated),
            DataHelper.GetParameter("Status", status.Status),
            DataHelper.GetParameter("Now", DataHelper.DateTime2dbDateTimeFormat(DateTime.Now)),
            DataHelper.GetParameter("HeartbeatInterval", status.HeartbeatInterval),
            DataHelper.GetParameter("BcommHeartbeat", status.BcommHeartbeat)
        };

        // Creates the status row that GetStatus, SaveStatus and HeartBeatPulse work on. It does
        // not check for an existing row, so calling it twice leaves two rows, and GetStatus then
        // reads only the first of them.
        string sql =
            $"INSERT INTO DataCollectionStatus (LastUpdated, Status, Heartbeat, HeartbeatInterval, bcomm_heartbeat) " +
            $"VALUES({DataHelper.GetParameterName("LastUpdated")},{DataHelper.GetParameterName("Status")},{DataHelper.GetParameterName("Now")},{DataHelper.GetParameterName("HeartbeatInterval")},{DataHelper.GetParameterName("BcommHeartbeat")})";

        if (transaction == null)
            dh.ExecuteNonQuery(CommandType.Text, sql, paramColl);
        else
            dh.ExecuteNonQuery(transaction, CommandType.Text, sql, paramColl);
    }

    #region utdata
    /// <summary>
    /// List all Ut data commands available
    /// </summary>
    /// <returns>List of Ut data commands. Key is sequence number</returns>
    public GeneriskIdOgVerdiListe<long, UtDataCommandCargo> ListUtDataCommands(ITransactionHelper transaction)
    {
        IDataHelper dh = DataHelper.GetDataHelperObject();
        IDataReader reader = null;
        // Entries are added in the order the rows arrive; the query has no ORDER BY, so that order
        // is whatever the database returns.
        GeneriskIdOgVerdiListe<long, UtDataCommandCargo> returnObj = new GeneriskIdOgVerdiListe<long, UtDataCommandCargo>();

        string query = $"SELECT * FROM Utdata";

        try
        {
            //Execute the command
            if (transaction == null)
                reader = dh.ExecuteReader(CommandType.Text, query);
            else
                reader = dh.ExecuteReader(transaction, CommandType.Text, query);

            //iterate it and return a list with results
            UtDataCommandReader utDataReader = new UtDataCommandReader(reader);
            while (reader.Read())
            {
                UtDataCommandCargo cargo = new UtDataCommandCargo(
                    utDataReader.SequenceNumber,
                    utDataReader.TerminalAddress,
                    utDataReader.Created,
                    utDataReader.Data
                    );
                returnObj.Add(cargo.SequenceNumber, cargo);
            }
        }
        finally
        {
            if (reader != null)
                reader.Close();
        }
        return returnObj;
    }

    /// <summary>
    /// Adds a new Ut data command to the database
    /// </summary>
    /// <param name="command"> -cargo that is to be entered into the database </param>
    /// <param name="transaction"> -transaction that is to be used</param>
    /// <returns>The sequence number of the new command</returns>
    public Int32 SaveUtDataCommand(UtDataCommandCargo command, ITransactionHelper transaction)
    {
        IDataHelper dh = DataHelper.GetDataHelperObject();

        // The fourth entry is the output slot for the new identity. The method reads it back by
        // index 3, so the array order must not change.
        IDataParameter[] paramColl = new IDataParameter[] {
            DataHelper.GetParameter ("TerminalAddress", DataHelper.EmptyString2Null (command.TerminalAddress)),
            DataHelper.GetParameter("Now", DateTime.Now),
            DataHelper.GetParameter("Data", DataHelper.EmptyString2Null (command.Data)),
            DataHelper.GetParameter ("output", GeneralDbType.Int, 4, ParameterDirection.Output)
        };
        paramColl[3].Direction = ParameterDirection.Output;


        // The INSERT and the SELECT run as one SQL Server batch. SCOPE_IDENTITY returns the
        // identity generated by this insert in the same scope, so identity values from triggers or
        // other sessions are not picked up.
        string sql =
            $"INSERT INTO Utdata (terminal_adresse, utdata_opprettet, utdata_linje) " +
            $"VALUES ({DataHelper.GetParameterName("TerminalAddress")},{DataHelper.GetParameterName("Now")},{DataHelper.GetParameterName("Data")}) " +
            $"SELECT {DataHelper.GetParameterName("output")} = SCOPE_IDENTITY()";


        if (transaction == null)
            dh.ExecuteNonQuery(CommandType.Text, sql, paramColl);
        else
            dh.ExecuteNonQuery(transaction, CommandType.Text, sql, paramColl);

        // The output value is only filled once the batch has run, so this read must stay after
        // ExecuteNonQuery; the value is then cast straight to Int32.
        return (Int32)paramColl[3].Value;
    }

    /// <summary>
    /// Deletes a command from the Utdata-table
    /// </summary>
    /// <param name="sequenceNumber">Sequence number of the command</param>
    /// <param name="transaction">SQL transaction</param>
    public void DeleteUtDataCommand(Int64 sequenceNumber, ITransactionHelper transaction)
    {
        IDataHelper dh = DataHelper.GetDataHelperObject();

        IDataParameter[] paramColl = new IDataParameter[] {
            DataHelper.GetParameter("sequenceNumber", sequenceNumber),
        };

        // Removes one line by utdata_sekvensnummer, the number that SaveUtDataCommand returns and
        // ListUtDataCommands uses as key; an unknown number deletes nothing.
        string sql =
            $"DELETE FROM Utdata WHERE utdata_sekvensnummer = {DataHelper.GetParameterName("sequenceNumber")}";

        if (transaction == null)
            dh.ExecuteNonQuery(CommandType.Text, sql, paramColl);
        else
            dh.ExecuteNonQuery(transaction, CommandType.Text, sql, paramColl);
    }

    /// <summary>
    /// Remove all streams
    /// </summary>
    public void DeleteStreams(ITransactionHelper transaction)
    {
        IDataHelper dh = DataHelper.GetDataHelperObject();
        // Clears every stream row, unlike DeleteStream, which removes a single number.
        string sql = "DELETE FROM STREAMS";

        if (transaction == null)
            dh.ExecuteNonQuery(CommandType.Text, sql);
        else
            dh.ExecuteNonQuery(transaction, CommandType.Text, sql);
    }
    #endregion

    #region Configuration

    /// <summary>
    /// Save a registration string block for a registration type
    /// </summary>
    /// <param name="key">Enum RegistrationType in BCommConfigurations db</param>
    /// <param name="block">The block of data to insert</param>
    public Int32 NewRegistrationTypeStringConfiguration(BCommRegistrationTypeEnum key, BCommRegistrationBlock block, ITransactionHelper transaction)
    {
        IDataHelper dh = DataHelper.GetDataHelperObject();

        Int32 nrRowsAffected;

        // Placeholders pair with columns by position: TERMINAL_ID goes to terminal_adresse, key to
        // stempling_type and Type to st_blokker_navn. Start and Length go to the position and
        // length columns, datatype to st_blokker_type, FillChar to st_blokker_fyll and alignment
        // to st_blokker_justering. GetRegistrationTypeStringConfiguration reads these same columns
        // back.
        string sql =
            $"INSERT INTO st_blokker" +
            $"(terminal_adresse,stempling_type,st_blokker_navn,st_blokker_fra_pos,st_blokker_lengde,st_blokker_type,st_blokker_fyll,st_blokker_justering)" +
            $" VALUES ({DataHelper.GetParameterName("TERMINAL_ID")}," +
            $"{DataHelper.GetParameterName("key")}," +
            $"{DataHelper.GetParameterName("Type")}," +
            $"{DataHelper.GetParameterName("Start")}," +
            $"{DataHelper.GetParameterName("Length")}," +
            $"{DataHelper.GetParameterName("datatype")}," +
            $"{DataHelper.GetParameterName("FillChar")}," +
            $"{DataHelper.GetParameterName("alignment")}" +
            $")";

        try
        {
            //Get needed values
            string alignment = string.Empty;
            string datatype = string.Empty;
            // An alignment that is neither Left nor Right leaves an empty string, which
            // EmptyString2Null then stores as NULL.
            switch (block.Alignment)
            {
                case RegistrationBlockAlignmentEnum.Left:
                    alignment = "V";
                    break;
                case RegistrationBlockAlignmentEnum.Right:
                    alignment = "H";
                    break;
                default:
                    break;
            }
            // Block types map to one-letter codes. A type outside the four listed keeps the empty
            // string and is stored the same way as an unknown alignment.
            switch (block.BlockType)
            {
                case RegistrationBlockDataTypeEnum.Alphanumeric:
                    datatype = "A";
                    break;
                case RegistrationBlockDataTypeEnum.Date:
                    datatype = "D";
                    break;
                case RegistrationBlockDataTypeEnum.Number:
                    datatype = "N";
                    break;
                case RegistrationBlockDataTypeEnum.Time:
                    datatype = "T";
                    break;
                default:
                    break;
            }
            // The key is bound by enum name, the form GetRegistrationTypeStringConfiguration
            // queries with, and block.Type is what ends up in the block name column.
            IDataParameter[] paramColl = new IDataParameter[] {
            DataHelper.GetParameter("TERMINAL_ID","XX"),
            DataHelper.GetParameter("key", key.ToString ()),
            DataHelper.GetParameter("Type",DataHelper.EmptyString2Null (block.Type)),
            DataHelper.GetParameter("Start",DataHelper.IntMin2inull (block.Start)),
            DataHelper.GetParameter("Length",DataHelper.IntMin2inull (block.Length)),
            DataHelper.GetParameter("datatype", DataHelper.EmptyString2Null (datatype)),
            DataHelper.GetParameter("FillChar",DataHelper.EmptyString2Null (block.FillChar)),
            DataHelper.GetParameter("alignment", DataHelper.EmptyString2Null (alignment))
            };


            //Execute the command
            if (transaction == null)
                nrRowsAffected = dh.ExecuteNonQuery(CommandType.Text, sql, paramColl);
            else

                nrRowsAffected = dh.ExecuteNonQuery(transaction, CommandType.Text, sql, paramColl);
        }
        catch (DbException dbEx)
        {
            // Database errors are rewrapped with only their message text, so the DbException
            // itself is not kept as inner exception. Other errors keep the original as inner
            // exception. The exception thrown here is not caught by the catch below, because a
            // throw inside one catch clause skips its sibling clauses.
            throw new CouldNotFetchDataException($"Insert RegistrationTypeString Configuration Failed {dbEx.Message}");
        }
        catch (Exception ex)
        {
            throw new CouldNotFetchDataException($"Error while inserting RegistrationTypeString Configuration: ", ex);
        }


        // The row count as reported by ExecuteNonQuery; a successful single-row insert gives 1.
        return nrRowsAffected;
    }

    /// <summary>
    /// Delete all device type configurations
    /// </summary>
    /// <param name="stemplingerList">the list of devices to delete</param>
    public void DeleteAllRegistrationTypeStringConfiguration(IEnumerable stemplingerList, ITransactionHelper transaction)
    {
        IDataHelper dh = DataHelper.GetDataHelperObject();

        var parmeters = new List<IDataParameter>();
        var stemplingerIDs = new List<string>();
        // The foreach casts each element to string, so a non-string element throws
        // InvalidCastException before any SQL runs.
        foreach (string stId in stemplingerList)
            stemplingerIDs.Add(stId);

        //Create where in
        var q = SQLHelper.ExpandInClauseAndParameterList<string>("stempling_type IN ({0})", stemplingerIDs, null, 1000);
        // q.Query becomes the WHERE condition and q.Parameters supplies the values for its
        // placeholders, so both must come from the same expansion call.
        string stempelInQuery = q.Query;
        parmeters.AddRange(q.Parameters);

        //Compose the query
        string sql = string.Format("DELETE from trc.st_blokker where {0}", stempelInQuery);

        // Deletes every block of the listed types, whatever their terminal_adresse.
        if (transaction == null)
            dh.ExecuteNonQuery(CommandType.Text, sql, parmeters.ToArray());
        else
            dh.ExecuteNonQuery(transaction, CommandType.Text, sql, parmeters.ToArray());
    }

    /// <summary>
    /// Empties the whole Utdata table; DeleteUtDataCommand removes a single line by sequence number
    /// instead.
    /// </summary>
    public void DeleteAllUtDataCommands(ITransactionHelper transaction)
    {
        IDataHelper dh = DataHelper.GetDataHelperObject();
        string sql = "DELETE FROM UTDATA";

        if (transaction == null)
            dh.ExecuteNonQuery(CommandType.Text, sql);
        else
            dh.ExecuteNonQuery(transaction, CommandType.Text, sql);
    }

    /// <summary>
    /// Sets the terminal to the offline status for repairs. Used by wintid to turn this illegal terminal offline for repairs.
    /// This terminal is configured from start (only) to respond with correct functionality, but should never be handled by wintid.
    /// </summary>
    /// <param name="address">The terminal that is going offline for repairs.</param>
    /// <param name="setOffline">True to set offline for repairs</param>
    public void SetTerminalOffline(string address, bool setOffline, ITransactionHelper transaction)
    {
        IDataHelper dh = DataHelper.GetDataHelperObject();

        IDataParameter[] paramColl = new IDataParameter[] {
            DataHelper.GetParameter("setOffline", DataHelper.Bool2Int (setOffline)),
            DataHelper.GetParameter ("address", address)
        };

        // Only terminal_til_reparasjon changes, the column SaveTerminal fills from
        // OfflineForRepairs. An address with no row updates nothing and raises no error here.
        string sql = $"update terminal set terminal_til_reparasjon={DataHelper.GetParameterName("setOffline")} where terminal_adresse = {DataHelper.GetParameterName("address")}";

        if (transaction == null)
            dh.ExecuteNonQuery(CommandType.Text, sql, paramColl);
        else
            dh.ExecuteNonQuery(transaction, CommandType.Text, sql, paramColl);
    }
    #endregion
}
