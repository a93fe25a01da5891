/*
 * Stores, loads, updates and deletes deadline setups together with their types, custom messages,
 * data items and per-day notifications, and routes saves of other setup kinds to their own save
 * methods. Public methods pass a null transaction to an internal overload. That overload gets a
 * transaction object from GetTransactionObject and aborts it on failure and finalizes it
 * afterwards only when no transaction was passed in, so nested calls share one caller-owned
 * transaction. The save helpers depend on each other's output: saving a type assigns the TypeId
 * that its data items and messages then copy, and notifications receive their DataId only after
 * the data rows are saved. An update deletes everything stored under the old setup and saves the
 * incoming one again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.AML;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Konfigurasjon;
using Calmeria.Cargo.Konfigurasjon.DeadlineSetup;
using Calmeria.Resources;
using Calmeria.Service.Reminders;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.SupportLib;

namespace Calmeria.Service;

public partial class OppsettService : AbstractService
{
    /// <summary>
    /// Collects the notifications of every data item of every type and saves them in batches; it
    /// relies on the data step having already copied DataId onto each notification.
    /// </summary>
    private void SaveDeadlineNotifCargosForSetup(DeadlineSetupCargo setup, ITransactionHelper t)
    {
        // A setup with null or empty Types has nothing to save, so no database call is made.
        if (setup.Types.IsNullOrEmpty()) return; 
        // Types with no data and data items with no notifications are filtered out before
        // flattening, so only non-empty notification lists add entries.
        var data = setup.Types.Where(x => !x.Data.IsNullOrEmpty()).SelectMany(type => type.Data.Where(data => !data.NotificationsOnDay.IsNullOrEmpty()).SelectMany(data => data?.NotificationsOnDay)).ToList();
        // Each save call gets at most 500 notifications; for example, 1,201 notifications become
        // three calls of 500, 500 and 201.
        foreach (var batch in data.Batch(500))
        {
            _setupSqlDb.SaveDeadlineSetupNotificationsInList(batch.ToList(), t);
        }
    }
    /// <summary>
    /// Prepares each type's data items by stamping their TypeId and computing their period, saves
    /// all data items in batches, and then passes each item's DataId on to its notifications.
    /// </summary>
    private void SaveDeadlineDataCargosForSetup(DeadlineSetupCargo setup, ITransactionHelper t, ReminderService ReminderService)
    {
        if (setup.Types.IsNullOrEmpty()) return; 
        foreach (var type in setup.Types)
        {
            // This runs before the save so that each stored data row carries its type's TypeId and
            // the computed period start and end.
            RecalculatePeriodsAndUpdateTypeIdsForDeadlineDataItems(type, t, ReminderService);
        }

        var dataItems = setup.Types?.Where(x => !x.Data.IsNullOrEmpty()).SelectMany(x => x.Data).ToList();
        // Data rows are saved at most 500 per call, in the same way as the notifications.
        foreach (var batch in dataItems.Batch(500))
        {
            _setupSqlDb.SaveDeadlineSetupDataInList(batch.ToList(), t);
        }

        // This runs after the batch saves, so each notification receives the DataId that its data
        // item holds once it has been stored.
        dataItems.ForEach(data =>
        {
            data.NotificationsOnDay.ForEach(notif => notif.DataId = data.DataId);
        });
    }
    /// <summary>
    /// Sets each data item's TypeId from its type and stores the period interval computed from the
    /// type's period settings and the item's selected date.
    /// </summary>
    private void RecalculatePeriodsAndUpdateTypeIdsForDeadlineDataItems(DeadlineSetupTypeCargo type, ITransactionHelper t, ReminderService ReminderService)
    {
        if (type.Data.IsNullOrEmpty()) return;
        // Only PeriodType.Period loads the period list, read through PeriodSetupId.Value, so such
        // a type needs a PeriodSetupId. Each period becomes a DateTimeInterval from FraDato to
        // TilDato, and every other period type passes null.
        var yearPeriods = type.PeriodType == PeriodTypeEnum.Period ? _periodService.GetPeriodForPeriodType(type.PeriodSetupId.Value, t).Values.Select(x => new DateTimeInterval(x.FraDato, x.TilDato, false)).ToList() : null;
        foreach(var data in type.Data)
        {
            data.TypeId = type.TypeId;
            var calculatedPeriodInterval = ReminderService.CalculatePeriodInterval(type.PeriodType, type.PeriodSetting, data.SelectedDate, yearPeriods);
            data.SetCalculatedPeriodStartEnd(calculatedPeriodInterval);
        }
    }

    /// <summary>
    /// Saves each type under the setup, then saves that type's custom messages, because a message
    /// needs the TypeId returned by the type save.
    /// </summary>
    private void SaveDeadlineTypeAndCustomMessages(DeadlineSetupCargo cargo, ITransactionHelper t)
    {
        foreach (var deadlineSetupType in cargo.Types)
        {
            deadlineSetupType.SetupId = cargo.SetupId;
            // The return value of the save replaces TypeId on the cargo, and later steps read that
            // value.
            deadlineSetupType.TypeId = _setupSqlDb.SaveDeadlineSetupType(deadlineSetupType, t);
            if (deadlineSetupType.CustomMessages != null)
            {
                foreach (var customMessage in deadlineSetupType.CustomMessages)
                {
                    customMessage.TypeId = deadlineSetupType.TypeId;
                    // The MessageId returned by the save is written back so that the caller's
                    // cargo holds the stored ids.
                    customMessage.MessageId = _setupSqlDb.SaveDeadlineSetupTypeMsg(customMessage, t);
                }
            }
        }
    }

    /// <summary>
    /// Inserts the setup row, then saves all of its dependent information, and returns the new
    /// SetupId.
    /// </summary>
    private int SaveNewDeadlineSetup(DeadlineSetupCargo setup, ITransactionHelper transaction)
    {
        Log.TraceEntry(setup, transaction);

        // When transaction is null, this creates a transaction owned by this method. The catch and
        // finally blocks below abort or finalize it only in that case and leave a caller's
        // transaction to the caller.
        var t = transaction.GetTransactionObject();
        try
        {
            // SetupId must be set before the dependent information is saved, because
            // SaveDeadlineTypeAndCustomMessages copies it onto every type.
            setup.SetupId = _setupSqlDb.SaveDeadlineSetup(setup, t);
            SaveAllDeadlineSetupInfo(setup, t);

            Log.TraceExit(setup.SetupId);

            return setup.SetupId;
        }
        catch (Exception ex)
        {
            Log.TraceCatch("Failure inserting new deadline setup with data.", ex);

            // Only a transaction created here is aborted; the exception is rethrown in either case
            // so the caller sees the failure.
            if (transaction == null)
            {
                t.Abort();
            }

            throw;
        }
        finally
        {
            if (transaction == null)
            {
                t.FinalizeTransaction();
            }
        }
    }
    /// <summary>
    /// Removes everything stored beneath a setup, children before parents: notifications, then data
    /// rows, then type messages, then types.
    /// </summary>
    private void DeleteDeadlineSetupAssociatedData(DeadlineSetupCargo cargo, ITransactionHelper t)
    {
        if (cargo.Types.IsNullOrEmpty()) return;
        // Distinct removes repeated DataIds. Notifications are deleted first because they are
        // looked up by the DataIds of the data rows deleted next.
        var dataIds = cargo.Types.SelectMany(x => x.Data.Select(y => y.DataId)).Distinct().ToList();
        // When no type has data items, both data deletions are skipped.
        if (dataIds.Count > 0)
        {
            _setupSqlDb.DeleteNotifsDataForDataIdsDeadlineSetup(dataIds, t);
            _setupSqlDb.DeleteDeadlineSetupsDataByDataIds(dataIds, t);
        }
        _setupSqlDb.DeleteDeadlineSetupsTypeMsgsByTypeIds(cargo.Types.Select(x => x.TypeId).ToList(), t);
        // Types are deleted by their owning SetupId rather than by TypeId; the setup row itself
        // remains.
        _setupSqlDb.DeleteDeadlineSetupsTypes(new List<int>() { cargo.SetupId }, t);
    }
    /// <summary>
    /// Replaces a stored setup with the incoming one inside a single transaction. Deleting first
    /// and then saving means new type, message and data ids are assigned each time.
    /// </summary>
    private void UpdateDeadlineSetup(DeadlineSetupCargo setup, ITransactionHelper transaction)
    {
        Log.TraceEntry(setup, transaction);

        var t = transaction.GetTransactionObject();
        try
        {
            // The stored version is loaded so that deletion uses the TypeIds and DataIds that
            // actually exist, not those on the incoming cargo.
            var old = GetDeadlineSetupWithDataById(setup.SetupId, t);

            if (old == null)
            {
                throw new InvalidOperationException("Setup is supposed to exist but does not, unable to update it");
            }

            // Only the name is compared. The setup row is written only when the name changed,
            // since everything beneath it is rewritten in any case.
            if (setup.SetupName != old.SetupName)
            {
                _setupSqlDb.UpdateDeadlineSetup(setup, t);
            }

            DeleteDeadlineSetupAssociatedData(old, t);
            SaveAllDeadlineSetupInfo(setup, t);
            Log.TraceExit();
        }
        catch (Exception ex)
        {
            Log.TraceCatch("Failure updating deadline setup.", ex);

            if (transaction == null)
            {
                t.Abort();
            }

            throw;
        }
        finally
        {
            if (transaction == null)
            {
                t.FinalizeTransaction();
            }
        }
    }

    /// <summary>
    /// If some applications are using a specific setup for example as a default dashboard setup. Remove those usages in applicationsetups that is using this setupId.
    /// </summary>
    public void RemoveUsagesOfDashboardSetupFromApplicationSetups(int setupId)
    {
        RemoveUsagesOfDashboardSetupFromApplicationSetups(setupId, null);
    }

    /// <summary>
    /// If some applications are using a specific setup for example as a default dashboard setup. Remove those usages in applicationsetups that is using this setupId.
    /// </summary>
    internal void RemoveUsagesOfDashboardSetupFromApplicationSetups(int setupId, ITransactionHelper transaction)
    {
        // Unlike the others, this method logs the exception without a message before the same
        // abort-and-rethrow handling.
        Log.TraceEntry(setupId, transaction);

        var t = transaction.GetTransactionObject();
        try
        {
            _setupSqlDb.RemoveUsagesOfDashboardSetupFromApplicationSetups(setupId, t);
            Log.TraceExit();
        }
        catch (Exception ex)
        {
            Log.TraceCatch(ex);

            if (transaction == null)
            {
                t.Abort();
            }

            throw;
        }
        finally
        {
            if (transaction == null)
            {
                t.FinalizeTransaction();
            }
        }
    }

    /// <summary>
    /// Removes the entire configuration of the deadline checker setup. (The given setupId)
    /// Also deletes all types, messages, data and notifications belonging to the setup before deleting the setup itself.
    /// </summary>
    public void DeleteDeadlineSetup(int setupId)
    {
        DeleteDeadlineSetup(setupId, null);
    }

    /// <summary>
    /// Checks that the setup exists and is not in use, then deletes its dependent data and finally
    /// the setup row.
    /// </summary>
    internal void DeleteDeadlineSetup(int setupId, ITransactionHelper transaction)
    {
        Log.TraceEntry(setupId, transaction);

        var t = transaction.GetTransactionObject();
        try
        {
            var old = GetDeadlineSetupWithDataById(setupId, t);

            if (old == null)
            {
                throw new InvalidOperationException(WinTid.SetupDoesntExistCantDelete);
            }

            // The in-use flag comes from the mini list, which is searched for the matching
            // SetupId.
            var setup = ListDeadlineSetupsMini(t).First(x => x.SetupId == setupId);
            if (setup.IsInUse)
            {
                throw new InvalidOperationException(WinTid.CantDeleteDeadlineSetupInUse);
            }

            DeleteDeadlineSetupAssociatedData(old, t);
            // The setup row goes last, after the types that belong to it are removed.
            _setupSqlDb.DeleteDeadlineSetup(setupId, t);
            Log.TraceExit();
        }
        catch (Exception ex)
        {
            Log.TraceCatch("Failure deleting deadline setup with data.", ex);

            if (transaction == null)
            {
                t.Abort();
            }

            throw;
        }
        finally
        {
            if (transaction == null)
            {
                t.FinalizeTransaction();
            }
        }
    }

    /// <summary>
    /// List the given deadline setups.
    /// </summary>
    /// <param name="setupIds">The setups to return. Leave empty to return all.</param>
    public Dictionary<int, DeadlineSetupCargo> ListDeadlineSetupsWithDataById(List<int> setupIds)
    {
        return ListDeadlineSetupsWithDataById(setupIds, null);
    }

    /// <summary>
    /// List all deadline setups with all data and notification
    /// </summary>
    public Dictionary<int, DeadlineSetupCargo> ListAllDeadlineSetupsWithData()
    {
        // A null id list asks for every setup, as the summary of the public list method describes.
        return ListDeadlineSetupsWithDataById(null, null);
    }

    /// <summary>
    /// Get a specific deadline setup on given Id.
    /// </summary>
    /// <param name="setupId">The setup to return.</param>
    public DeadlineSetupCargo GetDeadlineSetupWithDataById(int setupId)
    {
        return GetDeadlineSetupWithDataById(setupId, null);
    }
    
    internal DeadlineSetupCargo GetDeadlineSetupWithDataById(int setupId, ITransactionHelper transaction)
    {
        // Returns null when the id is not found, and callers check for that null before updating
        // or deleting.
        return ListDeadlineSetupsWithDataById(new List<int> { setupId }, transaction).Values.FirstOrDefault();
    }

    /// <summary>
    /// List all deadline setups with all data and notification
    /// </summary>
    internal Dictionary<int, DeadlineSetupCargo> ListAllDeadlineSetupsWithData(ITransactionHelper transaction)
    {
        return ListDeadlineSetupsWithDataById(null, transaction);
    }

    /// <summary>
    /// Loads setups with their data, then loads custom messages separately, keyed by TypeId, and
    /// attaches each message list to its type.
    /// </summary>
    internal Dictionary<int, DeadlineSetupCargo> ListDeadlineSetupsWithDataById(List<int> setupIds, ITransactionHelper transaction)
    {
        Log.TraceEntry(setupIds, transaction);

        var t = transaction.GetTransactionObject();
        try
        {
            var setups = _setupSqlDb.ListDeadlineSetupsWithData(setupIds, t);
            // The same id filter is applied to messages, so they cover the same setups as the
            // first query.
            var setupCustomMessages = _setupSqlDb.ListDeadlineSetupsCustomMessages(setupIds, t);
            // Indexes all types across the loaded setups by TypeId. A TypeId that appears twice
            // makes ToDictionary throw, so TypeIds must be unique within the result.
            var typesIndexed = setups.Values.SelectMany(x => x.Types).ToDictionary(x => x.TypeId, x => x);
            foreach (var msgs in setupCustomMessages)
            {
                // The indexer throws when a message key has no loaded type, so every returned
                // message list must belong to a type of the loaded setups.
                typesIndexed[msgs.Key].CustomMessages = msgs.Value;
            }

            Log.TraceExit(setups);

            return setups;
        }
        catch (Exception ex)
        {
            Log.TraceCatch("Failure listing deadline setups with data.", ex);

            if (transaction == null)
            {
                t.Abort();
            }

            throw;
        }
        finally
        {
            if (transaction == null)
            {
                t.FinalizeTransaction();
            }
        }
    }

    /// <summary>
    /// List all deadline setups.
    /// </summary>
    public List<DeadlineSetupCargoMini> ListDeadlineSetupsMini()
    {
        return ListDeadlineSetupsMini(null);
    }

    internal List<DeadlineSetupCargoMini> ListDeadlineSetupsMini(ITransactionHelper transaction)
    {
        Log.TraceEntry(transaction);

        var t = transaction.GetTransactionObject();
        try
        {
            var setups = _setupSqlDb.ListDeadlineSetupsMini(t);

            Log.TraceExit(setups);

            return setups;
        }
        catch (Exception ex)
        {
            Log.TraceCatch("Failure listing deadline setups mini list.", ex);

            if (transaction == null)
            {
                t.Abort();
            }

            throw;
        }
        finally
        {
            if (transaction == null)
            {
                t.FinalizeTransaction();
            }
        }
    }

    /// <summary>
    /// Lagrer et oppsett avgitt som argument. Oppsetttypen er medgitt av type param'et oppsettType
    /// </summary>
    /// <param name="oppsettType">Hvilken type oppsett som skal lagres</param>
    /// <param name="oppsettCargo">Cargo instansen som inneholder oppsett verdiene</param>
    /// <param name="transaction">Hvorvidt det eksisterer noen transaksjon allerede eller ikke</param>
    /// <returns>Cargoobjektet innsendt evt med nødvendig informasjon som må sendes tilbake til klient</returns>
    internal object LagreOppsett(oppsettCargoTypeEnum oppsettType, object oppsettCargo, ITransactionHelper transaction)
    {
        // Casts the untyped cargo to the class that matches oppsettType and calls the matching
        // save. A mismatched cargo causes an InvalidCastException, which is logged, aborts a
        // transaction owned here and is rethrown. An enum value with no case returns null.
        Log.TraceEntry(oppsettType, oppsettCargo, transaction);
        object toReturn = null;

        var t = transaction.GetTransactionObject();
        try
        {
            switch (oppsettType)
            {
                case oppsettCargoTypeEnum.Application:
                    toReturn = SaveApplicationSettingsWithRelations((ApplikasjonOppsettMedRelasjonerCargo)oppsettCargo, t);
                    break;
                case oppsettCargoTypeEnum.ApplicationSettingsWithRelations:
                    toReturn = LagreApplikasjonOppsett((ApplikasjonOppsettCargo)oppsettCargo, t);
                    break;
                case oppsettCargoTypeEnum.Godkjenning:
                    toReturn = LagreGodkjenningOppsett((GodkjenningOppsettCargo)oppsettCargo, t);
                    break;
                case oppsettCargoTypeEnum.Oppfolging:
                    toReturn = LagreOppfolgingOppsett((OppfolgingOppsettCargo)oppsettCargo, t);
                    break;
                case oppsettCargoTypeEnum.Prosjekt:
                    toReturn = LagreProsjektOppsett((ProsjektOppsettCargo)oppsettCargo, t);
                    break;
                case oppsettCargoTypeEnum.AML:
                    toReturn = SaveAMLSetup((AMLSetupCargo)oppsettCargo, t);
                    break;
                case oppsettCargoTypeEnum.Fravaer:
                    toReturn = LagreFravaerOppsett((FravaerOppsettCargo)oppsettCargo, t);
                    break;
                case oppsettCargoTypeEnum.ResultatRapport:
                    toReturn = LagreResultatRapportOppsett((ResultatRapportOppsettCargo)oppsettCargo, t);
                    break;
                case oppsettCargoTypeEnum.AbsencePercentReport:
                    toReturn = SaveAbsencePercentReportSetup((AbsencePercentReportSetupCargo)oppsettCargo, t);
                    break;
            }

        }
        catch (Exception ex)
        {
            Log.TraceCatch("En feil oppsto ved lagring av oppsett. OppsettType: " + oppsettType, ex);

            if (transaction == null)
            {
                t.Abort();
            }
            throw;
        }
        finally
        {
            if (transaction == null)
            {
                t.FinalizeTransaction();
            }
        }

        // The exit is traced after the finally block, so a transaction owned here is already
        // finalized when the result is returned.
        Log.TraceExit(toReturn);
        return toReturn;
    }

    internal ApplikasjonOppsettCargo HentApplikasjonOppsett(long positionId, ITransactionHelper transaction)
    {
        // Only the position id is known here, so the cargo argument is null and the shared method
        // loads the position itself.
        return HentApplikasjonOppsett(null, positionId, transaction);
    }

    internal ApplikasjonOppsettCargo HentApplikasjonOppsett(EmployeePositionCargo employeePositionCargo, ITransactionHelper transaction)
    {
        // The position id -1 is passed along with the cargo; the id is not read because the
        // supplied cargo is used instead.
        return HentApplikasjonOppsett(employeePositionCargo, -1, transaction);
    }

    /// <summary>
    /// Henter ut applikasjonsoppsettet
    /// </summary>
    /// <param name="employeePositionCargo">Ansatt som brukeren hører til. PositionModule innhenter automatisk stillingskategorierettighetene på bakgrunn av det</param>
    /// <param name="positionId">Positionid på ansatt som brukeren hører til. PositionModule innhenter automatisk stillingskategorierettighetene på bakgrunn av det</param>
    /// <param name="transaction">Hvorvidt det eksisterer noen transaksjon allerede eller ikke</param>
    /// <returns>Cargoobjektet</returns>
    private ApplikasjonOppsettCargo HentApplikasjonOppsett(EmployeePositionCargo employeePositionCargo, long positionId, ITransactionHelper transaction)
    {
        Log.TraceEntry(employeePositionCargo, positionId, transaction);

        ApplikasjonOppsettCargo toReturn;
        var t = transaction.GetTransactionObject();
        try
        {
            // A supplied position cargo is used as is; otherwise one is loaded by positionId
            // within the same transaction.
            var currentEmployeePosition = employeePositionCargo ?? EmployeeService.GetEmployeePositionCargo(positionId, t);
            var setupid = currentEmployeePosition.SetupId;
            toReturn = _setupSqlDb.HentApplikasjonOppsettData(setupid, t);
            // The cost-centre flag is true when CostCenterType is above zero, so 0 or a negative
            // value turns it off.
            toReturn.BrukerKostnadssted = currentEmployeePosition.CostCenterType > 0;

            // Choose, AlwaysChoose and DefaultFavorites turn job selection on; any other
            // DefaultJobSelection value turns it off.
            if(currentEmployeePosition.DefaultJobSelection == DefaultJobSelectionType.Choose || 
               currentEmployeePosition.DefaultJobSelection == DefaultJobSelectionType.AlwaysChoose || 
               currentEmployeePosition.DefaultJobSelection == DefaultJobSelectionType.DefaultFavorites)
            {
                toReturn.BrukerJobb = true;
            }
            else
            {
                toReturn.BrukerJobb = false;
            }
        }
        catch (Exception ex)
        {
            Log.TraceCatch("En feil oppsto ved henting av oppsett", ex);

            if (transaction == null)
            {
                t.Abort();
            }
            throw;
        }
        finally
        {
            if (transaction == null)
            {
                t.FinalizeTransaction();
            }
        }

        Log.TraceExit(toReturn);
        return toReturn;
    }

    public AMLSetupCargo GetAmlSetupById(int setupId)
    {
        return GetAmlSetupById(setupId, null);
    }

    internal AMLSetupCargo GetAmlSetupById(int setupId, ITransactionHelper t)
    {
        // The userId is null for a lookup by id, and FirstOrDefault returns null when no AML setup
        // has that id.
        return ListAmlSetups(new List<int> { setupId }, null, t).FirstOrDefault();
    }

    public List<AMLSetupCargo> ListAmlSetups(List<int> setupIds, string userId)
    {
        return ListAmlSetups(setupIds, userId, null);
    }
}
