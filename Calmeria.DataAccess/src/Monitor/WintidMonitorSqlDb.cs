/*
 * Keeps one status row per service, service ID and hostname in wintidmonitor_status. UpdateStatus
 * upserts the row, Heartbeat stamps its heartbeat column, and GetStatus reads the row back
 * together with that heartbeat. All three build placeholders with DataHelper.GetParameterName and
 * bind values from anonymous objects, whose property names must match those placeholder names.
 */
using System;
using System.Data;
using Calmeria.Cargo.Monitor;
using Dapper;
using Calmeria.DataAccess.Shared;
using SupportLibrary.Data;
using SupportLibrary.Logging;

namespace Calmeria.DataAccess.Monitor
{
    [Log]
    #region Class WintidMonitorSqlDb
    /// <summary>
    /// The SQL implementation of IWintidMonitorDb
    /// </summary>
    public class WintidMonitorSqlDb : AbstractDataAccess
    {
        public void UpdateStatus(WintidMonitorStatus status, ITransactionHelper transaction)
        {
            // MERGE matches on the three key columns. A match overwrites every column with the new
            // values, and no match inserts a new row. The heartbeat column is not part of the
            // MERGE, so an update leaves it unchanged and an inserted row gets no heartbeat here.
            var sql = $@"MERGE wintidmonitor_status AS target
USING (VALUES ({DataHelper.GetParameterName("service")},{DataHelper.GetParameterName("service_id")},{DataHelper.GetParameterName("hostname")},{DataHelper.GetParameterName("status")},{DataHelper.GetParameterName("version")},{DataHelper.GetParameterName("data")},{DataHelper.GetParameterName("timestamp")}))
AS source (service, service_id, hostname, status, version, data, timestamp)
ON target.Service = source.Service AND target.service_id = source.service_id AND source.hostname = target.hostname
WHEN MATCHED THEN
UPDATE SET target.service_id = source.service_id, target.hostname = source.hostname, target.status = source.Status, target.version = source.version, target.data = source.data, target.timestamp = source.timestamp
WHEN NOT MATCHED THEN
INSERT (service, service_id, hostname, status, version, data, timestamp)
VALUES (source.service, source.service_id, source.hostname, source.status, source.version, source.data, source.timestamp);";

            DapperHelper.Execute(sql, new
            {
                service = status.Service,
                service_id = status.ServiceId,
                hostname = status.Hostname,
                status = status.Status,
                version = status.Version,
                data = status.Data,
                timestamp = status.Timestamp,
            }, transaction);
        }

        /// <summary>
        /// Looks up the row by the same three-part key that UpdateStatus merges on. It also returns
        /// heartbeat, which only Heartbeat writes.
        /// </summary>
        public WintidMonitorStatus GetStatus(string service, string serviceId, string hostname, ITransactionHelper transaction)
        {
            return DapperHelper.QueryFirstOrDefault<WintidMonitorStatus>(
                $"SELECT service, service_id, hostname, status, version, data, timestamp, heartbeat FROM wintidmonitor_status WHERE service = {DataHelper.GetParameterName("service")} AND service_id = {DataHelper.GetParameterName("service_id")} AND hostname = {DataHelper.GetParameterName("hostname")}", 
                new { service = service, service_id = serviceId, hostname = hostname}, 
                transaction);
        }

        /// <summary>
        /// This is a plain UPDATE, so nothing is written for a key that has no row yet;
        /// UpdateStatus must have created the row first. The stamp is DateTime.Now, which is the
        /// server's local time, not UTC.
        /// </summary>
        public void Heartbeat(string service, string serviceId, string hostname, ITransactionHelper transaction)
        {
            DapperHelper.Execute(
                $"UPDATE wintidmonitor_status SET heartbeat = {DataHelper.GetParameterName("heartbeat")} WHERE service = {DataHelper.GetParameterName("service")} AND service_id = {DataHelper.GetParameterName("service_id")} and hostname = {DataHelper.GetParameterName("hostname")}",
                new { heartbeat = DateTime.Now, service = service, service_id = serviceId, hostname = hostname },
                transaction);
        }        
    }
    #endregion
}
