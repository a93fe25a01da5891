using Newtonsoft.Json;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Employee;
using Calmeria.Cargo.Language;
using Calmeria.Resources;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Email;
using Calmeria.Service.EmailNotifier;
using Calmeria.Service.Language;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;

namespace Calmeria.Service.Employee
{
  public class OwnerlessDataEmailService : AbstractService
  {
    private readonly LanguageService _languageService = new LanguageService();

    private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(OwnerlessDataEmailService));

    private class PositionWithOwnerlessData
    {
      public EmployeePositionCargo Position { get; set; }
      public List<DateTimeInterval> OwnerlessDataIntervals { get; set; }
    }

    private class ManagerEmailingData
    {
      public CultureInfo Culture { get; set; }
      public BrukerCargo ManagerCargo { get; set; }
      public Dictionary<EmployeeCargo, List<PositionWithOwnerlessData>> EmployeeDataMap { get; set; }
    }
    /// <summary>
    /// Lists the email content to send to the managers of the employees with the given ids.
    /// Result is a dictionary key manager id and value email data object to send to the user.
    /// </summary>
    /// <param name="employeeIds">The employee ids to send the email about.</param>
    /// <returns>A dictionary of manager id and email data objects to send.</returns>
    public Dictionary<string, EmailData> ListManagerEmailsAboutOwnerlessDataForEmployees(
      List<int> employeeIds)
    {
      return ListManagerEmailsAboutOwnerlessDataForEmployees(employeeIds, null);
    }
    /// <summary>
    /// Lists the email content to send to the managers of the employees with the given ids.
    /// Result is a dictionary key manager id and value email data object to send to the user.
    /// </summary>
    /// <param name="employeeIds">The employee ids to send the email about.</param>
    /// <returns>A dictionary of manager id and email data objects to send.</returns>
    internal Dictionary<string, EmailData> ListManagerEmailsAboutOwnerlessDataForEmployees(
      List<int> employeeIds,
      ITransactionHelper transaction)
    {
      Log.TraceEntry(employeeIds, transaction);
      ITransactionHelper helper = DataHelper.GetTransactionObject(transaction);
      try
      {
        // When no employee ids are given, employeeMap comes back null, but the empty manager map
        // returns early before the map is used.
        Dictionary<BrukerCargo, List<int>> managerEmployeeIdMap = ListManagersWithEmployeeIdsToSendEmailsTo(employeeIds, helper, out Dictionary<int, EmployeeCargo> employeeMap);
        if (managerEmployeeIdMap.IsNullOrEmpty())
        {
          Log.TraceExit();
          return new Dictionary<string, EmailData>();
        }

        Dictionary<string, ManagerEmailingData> managersWithEmployeeOwnerlessDataMap = CreateManagersWithEmployeeOwnerlessDataMap(employeeMap, managerEmployeeIdMap, helper);
        Dictionary<string, EmailData> result = CreateManagerEmailMapToSend(managersWithEmployeeOwnerlessDataMap);
        Log.TraceExit(result);
        return result;
      }
      catch (Exception ex)
      {
        Log.TraceCatch("Failure sending emails about ownerless data", ex);
        // Only a transaction created here is aborted or finalized; a caller-supplied transaction
        // stays under the caller's control.
        if (transaction == null)
        {
          helper.Abort();
        }

        throw;
      }
      finally
      {
        if (transaction == null)
        {
          helper.FinalizeTransaction();
        }
      }
    }
    /// <summary>
    /// Sends the given emails with data about ownerless data to the email receivers.
    /// </summary>
    /// <param name="emailDataToSend">The emails to send.</param>
    public void SendOwnerlessDataEmails(Dictionary<string, EmailData> emailDataToSend)
    {
      SendOwnerlessDataEmails(emailDataToSend, null);
    }
    /// <summary>
    /// Sends the given emails with data about ownerless data to the email receivers.
    /// </summary>
    /// <param name="emailDataToSend">The emails to send.</param>
    internal void SendOwnerlessDataEmails(Dictionary<string, EmailData> emailDataToSend, ITransactionHelper transaction)
    {
      Log.TraceEntry(emailDataToSend, transaction);
      ITransactionHelper helper = DataHelper.GetTransactionObject(transaction);
      try
      {
        if (emailDataToSend.IsNullOrEmpty())
        {
          Log.TraceExit();
          return;
        }

        EmailService mailService = new EmailService(helper);
        foreach (var kv in emailDataToSend)
        {
          try
          {
            mailService.Send(kv.Value.Subject, kv.Value.Content, new List<string> { kv.Value.To });
          }
          catch (Exception ex)
          {
            Log.TraceCatch($"Failed sending ownerless data email to {kv.Value.To}", ex);
          }
        }
        Log.TraceExit();
      }
      catch (Exception ex)
      {
        Log.TraceCatch("Failure sending ownerless data emails", ex);
        if (transaction == null)
        {
          helper.Abort();
        }

        throw;
      }
      finally
      {
        if (transaction == null)
        {
          helper.FinalizeTransaction();
        }
      }
    }
    //-----------------------------------------------------------------
    private Dictionary<string, EmailData> CreateManagerEmailMapToSend(Dictionary<string, ManagerEmailingData> managersWithEmployeeOwnerlessDataMap)
    {
      Dictionary<string, EmailData> result = new Dictionary<string, EmailData>();

      CultureInfo originalUiCulture = Thread.CurrentThread.CurrentUICulture;
      try
      {
        foreach (var kv in managersWithEmployeeOwnerlessDataMap.Values)
        {
          // The UI culture is switched per manager so that resource strings such as the subject
          // and labels, and the short date format, come out in that manager's language; the
          // finally block restores it even if building one email throws.
          Thread.CurrentThread.CurrentUICulture = kv.Culture;
          EmailData emailData = new EmailData
          {
            To = kv.ManagerCargo.EpostAdresse,
            Subject = WinTid.OwnerlessDataFoundAfterEmployeeImport,
            Content = GetManagerOwnerlessDataEmailContent(kv.EmployeeDataMap)
          };

          // Keyed by the manager's user id; since managers are grouped by id upstream, each
          // manager gets exactly one combined email.
          result.Add(kv.ManagerCargo.BrukerId, emailData);
        }
      }
      finally
      {
        Thread.CurrentThread.CurrentUICulture = originalUiCulture; //Resetting current culture to the original.
      }

      return result;
    }
    //-----------------------------------------------------------------
    private string GetManagerOwnerlessDataEmailContent(Dictionary<EmployeeCargo, List<PositionWithOwnerlessData>/*positions of employee*/> employeeOwnerlessData)
    {
      StringBuilder builder = new StringBuilder();
      builder.Append(string.Format(WinTid.OwnerlessDataFoundForXEmployeesAfterEmployeeImport, employeeOwnerlessData.Count));

      // Employees are sorted by name so the email reads alphabetically; positions keep their
      // stored order.
      foreach (var kv in employeeOwnerlessData.OrderBy(x => x.Key.Name))
      {
        builder.AppendLine(Environment.NewLine);
        builder.AppendLine($"{kv.Key.Name} - {kv.Key.ExternalEmployeeId}:");

        foreach (PositionWithOwnerlessData positionData in kv.Value)
        {
          string positionInfo = GetPositionEmailContent(positionData);
          builder.AppendLine(positionInfo);
        }
      }
      // Trim removes the blank lines added before the first employee and after the last interval.
      return builder.ToString().Trim();
    }
    //-----------------------------------------------------------------
    private string GetPositionEmailContent(PositionWithOwnerlessData position)
    {
      StringBuilder builder = new StringBuilder();
      string description = position.Position.SanitizedPositionDescription;

      if (!string.IsNullOrEmpty(position.Position.CorrelationId))
      {
        // "__default" is shown using the translated default chain name rather than the raw id.
        string positionCorrelationId = position.Position.CorrelationId == "__default"
          ? PublicConstants.DefaultPositionChainCorrelationIdTranslation
          : position.Position.CorrelationId;

        description = $"{description} ({positionCorrelationId})";
      }

      builder.AppendLine($"{WinTid.Position} {description} {WinTid.HasFollowingOwnerlessDataIntervals.ToLowerInvariant()} - ");
      foreach (DateTimeInterval interval in position.OwnerlessDataIntervals.OrderBy(x => x.Start))
      {
        // An open-ended interval prints as "start - ...", e.g. "01.02.2020 - ...".
        string end = interval.EndDateIsOpenEnded ? "..." : interval.End.ToShortDateString();
        string intervalLine = $"{interval.Start.ToShortDateString()} - {end}";
        builder.AppendLine(intervalLine);
      }

      return builder.ToString().Trim();
    }
    //-----------------------------------------------------------------
    private Dictionary<string, ManagerEmailingData> CreateManagersWithEmployeeOwnerlessDataMap(
      Dictionary<int, EmployeeCargo> employeeMap,
      Dictionary<BrukerCargo, List<int>/*employee id list for manager*/> managerEmployeeIdMap,
      ITransactionHelper t)
    {
      Dictionary<string, ManagerEmailingData> result = new Dictionary<string, ManagerEmailingData>();

      //Get the ownerless data for all the positions in the employees
      Dictionary<long /*position id*/, Dictionary<PositionDataType, List<PositionData>>> ownerlessDataForPositions = 
        ListOwnerlessDataMapForEmployees(employeeMap, managerEmployeeIdMap, t);
      // No ownerless data anywhere means no manager gets an email, so language lookup is skipped.
      if (ownerlessDataForPositions.IsNullOrEmpty())
      {
        return result;
      }

      //Get the language for all the relevant managers.
      Dictionary<string, UserLanguageSettings> managerLanguageMap = GetManagerLanguageMap(managerEmployeeIdMap, t);

      foreach (var kv in managerEmployeeIdMap)
      {
        foreach (int employeeId in kv.Value)
        {
          // Only positions that actually have ownerless data are kept, so a manager gets an entry
          // for an employee only if at least one of their positions is affected.
          IEnumerable<EmployeePositionCargo> usablePositions = employeeMap[employeeId].AllPositions.Where(x => ownerlessDataForPositions.ContainsKey(x.PositionId));
          HandleAddingPositionsToManagerMaps(kv.Key, employeeMap, ownerlessDataForPositions, usablePositions, result, managerLanguageMap);
        }
      }

      return result;
    }
    //-----------------------------------------------------------------
    private Dictionary<long, Dictionary<PositionDataType, List<PositionData>>> ListOwnerlessDataMapForEmployees(
      Dictionary<int, EmployeeCargo> employeeMap, 
      Dictionary<BrukerCargo, List<int>> managerEmployeeIdMap, 
      ITransactionHelper t)
    {
      // A position may be listed by several employees or managers, so ids are de-duplicated before
      // the single lookup.
      IEnumerable<long> allPositionIds = managerEmployeeIdMap.Values.SelectMany(x => x).SelectMany(employeeId => employeeMap[employeeId].AllPositionIds);
      OwnerlessDataService ownerlessDataService = new OwnerlessDataService(AuditLogService.GetIdentity());
      OwnerlessDataOptions ownerlessDataOptions = new OwnerlessDataOptions
      {
        InternalSystemPositionsCanBelongToDifferentEmployees = true
      };
      return ownerlessDataService.ListDataForPositionsInList(allPositionIds.Distinct().ToList(), t, ownerlessDataOptions);
    }
    //-----------------------------------------------------------------
    private Dictionary<string, UserLanguageSettings> GetManagerLanguageMap(Dictionary<BrukerCargo, List<int>> managerEmployeeIdMap, ITransactionHelper t)
    {
      List<string> managerIdList = managerEmployeeIdMap.Keys.Select(x => x.BrukerId).ToList();
      return _languageService.ListLanguageMapForManagersInListOrAll(managerIdList, t);
    }
    //-----------------------------------------------------------------
    private void HandleAddingPositionsToManagerMaps(BrukerCargo managerCargo, Dictionary<int, EmployeeCargo> employeeMap, Dictionary<long, Dictionary<PositionDataType, List<PositionData>>> ownerlessDataForPositions, IEnumerable<EmployeePositionCargo> usablePositions,
      Dictionary<string, ManagerEmailingData> managerDataMap, Dictionary<string, UserLanguageSettings> languageMap)
    {
      foreach (EmployeePositionCargo position in usablePositions)
      {
        //Get the manager object in our result
        if (!managerDataMap.TryGetValue(managerCargo.BrukerId, out ManagerEmailingData managerData))
        {
          managerData = new ManagerEmailingData
          {
            EmployeeDataMap = new Dictionary<EmployeeCargo, List<PositionWithOwnerlessData>>(),
            ManagerCargo = managerCargo,
            Culture = languageMap[managerCargo.BrukerId].Culture
          };

          // This assignment replaces the dictionary that was just created in the initializer with
          // a new, equally empty one.
          managerData.EmployeeDataMap = new Dictionary<EmployeeCargo, List<PositionWithOwnerlessData>>();
          managerDataMap.Add(managerCargo.BrukerId, managerData);
        }

        //Get the employee object in the manager object
        EmployeeCargo employeeCargo = employeeMap[position.EmployeeId];
        if (!managerData.EmployeeDataMap.TryGetValue(employeeCargo, out List<PositionWithOwnerlessData> positionList))
        {
          positionList = new List<PositionWithOwnerlessData>();
          managerData.EmployeeDataMap.Add(employeeCargo, positionList);
        }

        //Add the position to the employee object in the manager object
        IEnumerable<DateTimeInterval> ownerlessIntervals = ownerlessDataForPositions[position.PositionId].Values.SelectMany(x => x.Select(y => y.DateInterval));
        PositionWithOwnerlessData positionWithOwnerlessData = new PositionWithOwnerlessData
        {
          OwnerlessDataIntervals = DateTimeHelper.ListCombinedIntervals(ownerlessIntervals),
          Position = position
        };
        positionList.Add(positionWithOwnerlessData);
      }
    }
    //-----------------------------------------------------------------
    private Dictionary<BrukerCargo, List<int>/*Employee id list*/> ListManagersWithEmployeeIdsToSendEmailsTo(
      List<int> employeeIds,
      ITransactionHelper t,
      out Dictionary<int, EmployeeCargo> employeeMap)
    {
      employeeMap = null;
      Dictionary<BrukerCargo, List<int>> result = new Dictionary<BrukerCargo, List<int>>();

      if (employeeIds.IsNullOrEmpty())
      {
        return result;
      }

      Dictionary<int, AvdelingCargo> departmentsWithManagers = new EnhetService()
        .ListDepartment(t).Where(x => x.ManagerEmployeeId != int.MinValue)
        .ToDictionary(x => x.AvdelingNr, x => x);

      employeeMap = new EmployeeService().GetEmployeeCargosFromListOfPositionIdsOrEmployeeIds(
        null, employeeIds, true, false, t);
      IEnumerable<EmployeePositionCargo> positions = employeeMap.Values.SelectMany(x => x.AllPositions);

      Dictionary<int, List<int>/*employeeIds*/> managerEmployeeIdMap = CreateManagerEmployeeIdMap(positions, departmentsWithManagers);
      result = CreateManagersWithEmployeeIdsToSendEmailsMapFromManagerIdMap(managerEmployeeIdMap, t);

      return result;
    }
    //-----------------------------------------------------------------
    /// <summary>
    /// Creates a map with manager employee id as the key and a list of employee ids as the value for all the given employee positions.
    /// </summary>
    /// <param name="positions">The positions to find the managers and employee ids from.</param>
    /// <param name="departmentsWithManagers">The departments belonging to the given positions.</param>
    /// <returns>A dictionary of manager employee id keys to list of employee ids.</returns>
    private Dictionary<int, List<int>> CreateManagerEmployeeIdMap(IEnumerable<EmployeePositionCargo> positions, Dictionary<int, AvdelingCargo> departmentsWithManagers)
    {
      Dictionary<int, List<int>> result = new Dictionary<int, List<int>>();
      foreach (EmployeePositionCargo positon in positions)
      {
        int managerEmployeeId;
        // int.MinValue marks "no manager"; a manager set directly on the position wins over the
        // department's manager.
        if (positon.ManagerEmployeeId != int.MinValue)
        {
          managerEmployeeId = positon.ManagerEmployeeId;
        }
        else
        {
          // Positions whose department has no manager, or is unknown, are dropped, so their
          // employee may get no email at all.
          if (!departmentsWithManagers.TryGetValue(positon.DepartmentId, out AvdelingCargo department))
          {
            //Department does not exist.
            continue;
          }

          managerEmployeeId = department.ManagerEmployeeId;
        }

        if (!result.TryGetValue(managerEmployeeId, out List<int> employeeIds))
        {
          employeeIds = new List<int>();
          result.Add(managerEmployeeId, employeeIds);
        }

        // One employee with several positions under the same manager is listed only once for that
        // manager.
        if (employeeIds.Contains(positon.EmployeeId))
        {
          //Skip the current employee if they already are added (can happen if many positions are in the same department, for example).
          continue;
        }

        employeeIds.Add(positon.EmployeeId);
      }

      return result;
    }
    //-----------------------------------------------------------------
    /// <summary>
    /// Creates a map containing a manager as the key and a list of employees related to this manager. All managers who are not in the list of brukers in the system are excluded.
    /// </summary>
    /// <param name="managerEmployeeIdMap">Manager key to list of employee ids to include for the manager.</param>
    /// <param name="t">A transaction object.</param>
    /// <returns>A dictionary of manager key to list of employee ids.</returns>
    private Dictionary<BrukerCargo, List<int>> CreateManagersWithEmployeeIdsToSendEmailsMapFromManagerIdMap(
      Dictionary<int, List<int>> managerEmployeeIdVsEmployeeIdListMap, ITransactionHelper t)
    {
      Dictionary<BrukerCargo, List<int>> result = new Dictionary<BrukerCargo, List<int>>();
      if (managerEmployeeIdVsEmployeeIdListMap.IsNullOrEmpty())
      {
        return result;
      }

      //Find all the brukers with no empty employee id to use the data to find the managers to send emails to.
      Dictionary<int, BrukerCargo> brukerWithEmployeeId = new BrukerService().ListBrukere(t)
        .Where(x => x.Value.EmployeeId != int.MinValue)
        .ToDictionary(x => x.Value.EmployeeId, x => x.Value);

      foreach (var manager in managerEmployeeIdVsEmployeeIdListMap)
      {
        // Managers with no user account or no email address are silently skipped, and their
        // employees are not reported to anyone.
        if (brukerWithEmployeeId.TryGetValue(manager.Key, out BrukerCargo managerBruker)
          && !string.IsNullOrEmpty(managerBruker.EpostAdresse))
        {
          //Manager found that has an employee id, since the employee is the manager is also a manager.
          result.Add(managerBruker, manager.Value);
        }
      }

      return result;
    }
  }
}
