/*
 * Keeps browser push registrations in the web_push_registration table, keyed by registration_id
 * and grouped by employee. New registrations are inserted without an id, and updates overwrite
 * every stored field of the row with that id. Rows can be deleted by endpoint, by employee or all
 * at once, and listing rebuilds each row into a WintidWebPushRegistrationCargo. Every call goes
 * through DapperHelper with the caller's transaction.
 */
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.Notification.WebPush;
using Calmeria.DataAccess.Shared;
using SupportLibrary.Data;
using SupportLibrary.Logging;


namespace Calmeria.DataAccess.Notification;

[Log]
public class WebPushSqlDb : AbstractDataAccess
{
    public void SaveNewWebPushRegistration(WintidWebPushRegistrationCargo registration, ITransactionHelper transaction)
    {
        // Anonymous-type members take their names from the accessed properties (EmployeeId,
        // Endpoint, Key and so on), and those are the names the SQL parameters below refer to.
        var values = new
        {
            registration.EmployeeId,
            registration.WebPushRegistration.Endpoint,
            registration.WebPushRegistration.Key,
            registration.WebPushRegistration.Auth,
            registration.WebPushRegistration.ExpirationTime,
            registration.Description,
            registration.VapidPublicKey,
            registration.UserAgent
        };
        // registration_id and last_changed are not written here, though the list query reads them
        // back. The key column is bracketed because KEY is a reserved word in SQL Server.
        DapperHelper.Execute(
            $"INSERT INTO web_push_registration (employee_id, endpoint, [key], auth, expiration_time, description, vapid_public_key, user_Agent) VALUES ("
            + $"{DataHelper.GetParameterName("EmployeeId")},"
            + $"{DataHelper.GetParameterName("Endpoint")},"
            + $"{DataHelper.GetParameterName("Key")},"
            + $"{DataHelper.GetParameterName("Auth")},"
            + $"{DataHelper.GetParameterName("ExpirationTime")},"
            + $"{DataHelper.GetParameterName("Description")},"
            + $"{DataHelper.GetParameterName("VapidPublicKey")},"
            + $"{DataHelper.GetParameterName("UserAgent")}"
            + ")", values,  transaction);
    }

    public void UpdateExistingWebPushRegistration(WintidWebPushRegistrationCargo registration, ITransactionHelper transaction)
    {
        var values = new
        {
            registration.EmployeeId,
            registration.WebPushRegistration.Endpoint,
            registration.WebPushRegistration.Key,
            registration.WebPushRegistration.Auth,
            registration.WebPushRegistration.ExpirationTime,
            registration.Description,
            registration.VapidPublicKey,
            registration.UserAgent,
            registration.RegistrationId
        };
        // Overwrites all eight fields of the row matching RegistrationId, employee_id included; an
        // unknown id changes no row.
        DapperHelper.Execute(
                $"UPDATE web_push_registration SET "
                + $"employee_id = {DataHelper.GetParameterName("EmployeeId")}, "
                + $"endpoint = {DataHelper.GetParameterName("Endpoint")}, "
                + $"[key] = {DataHelper.GetParameterName("Key")}, "
                + $"auth = {DataHelper.GetParameterName("Auth")}, "
                + $"expiration_time = {DataHelper.GetParameterName("ExpirationTime")}, "
                + $"description = {DataHelper.GetParameterName("Description")}, "
                + $"vapid_public_key = {DataHelper.GetParameterName("VapidPublicKey")}, "
                + $"user_agent = {DataHelper.GetParameterName("UserAgent")} "
                + $"WHERE registration_id = {DataHelper.GetParameterName("RegistrationId")}", values, transaction);
    }

    public void DeleteByEndpoint(string endpoint, ITransactionHelper transaction)
    {
        var values = new { Endpoint = endpoint };
        // Removes every registration with this endpoint, whichever employee owns it.
        DapperHelper.Execute($"DELETE FROM web_push_registration WHERE endpoint = {DataHelper.GetParameterName("Endpoint")}",  values, transaction);
    }

    public void DeleteAllWebPushRegistrationsForEmployee(int employeeId, ITransactionHelper transaction)
    {
        var values = new { EmployeeId = employeeId};
        DapperHelper.Execute($"DELETE FROM web_push_registration WHERE employee_id = {DataHelper.GetParameterName("EmployeeId")}",  values, transaction);
    }

    public int DeleteAllWebPushRegistrations(ITransactionHelper transaction)
    {
        // Clears the whole table and passes on the integer that DapperHelper.Execute returns.
        return DapperHelper.Execute("DELETE FROM web_push_registration", transaction);
    }

    public IEnumerable<WintidWebPushRegistrationCargo> ListWebPushRegistrationsForEmployee(int employeeId, ITransactionHelper transaction)
    {
        var dtos = DapperHelper.Query<WebPushRegistrationDto>(
            $"SELECT  registration_id, employee_id, last_changed,  endpoint, expiration_time, [key], auth, user_agent, description, vapid_public_key " +
            $"FROM web_push_registration WHERE employee_id = {DataHelper.GetParameterName("EmployeeId")}",
            new { EmployeeId = employeeId }, transaction);
        // Deferred: on enumeration each row becomes a WebPushRegistration from endpoint, key, auth
        // and expiry. That is then wrapped with its id, employee, change time, user agent, VAPID
        // key and description.
        return dtos.Select(dto =>
        {
            var webPushRegistration = new WebPushRegistration(dto.Endpoint, dto.Key, dto.Auth, dto.ExpirationTime);
            return WintidWebPushRegistrationCargo.CreateExisting(dto.RegistrationId, dto.EmployeeId, dto.LastChanged, webPushRegistration, dto.UserAgent, dto.VapidPublicKey, dto.Description);
        });
    }
}
