/*
 * Gathers setups of several kinds, and reads and saves absence percent report setups and AML
 * setups, using the setup data store and the AML service. Nearly every method takes an optional
 * transaction helper and resolves it through DataHelper.GetTransactionObject. When the caller
 * passed null, the method owns the transaction: it aborts it on failure and finalizes it in the
 * finally block. A transaction the caller supplied is left for the caller to close. Public
 * overloads pass null so they run on their own transaction, and internal overloads forward the
 * resolved one so that nested reads and writes share it. Changes to application setups become
 * audit log entries by diffing an original and an updated cargo.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Calmeria.Cargo;
using Calmeria.Cargo.AML;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Konfigurasjon;
using Calmeria.DataAccess;
using Calmeria.Resources;
using Calmeria.Service.AML;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using MethodBoundaryAspect;

#endregion

namespace Calmeria.Service
{
    /// <summary>
    /// Class containing methods to handle service requests related to setups.
    /// </summary>
    public partial class OppsettService : AbstractService
    {
        /// <summary>
        /// Shared trace logger for every part of this partial class; the methods log entry, caught
        /// exceptions and exit values through it.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(OppsettService));

        /// <summary>
        /// Builds one flat list from every setup kind by calling each kind's list method with no
        /// user filter and the same resolved transaction t, so all reads happen inside one
        /// transaction. Results shaped as dictionaries contribute only their values. Application
        /// setups are limited to the Employee setup type here. The order of kinds in the result
        /// follows the order of the calls.
        /// </summary>
        internal List<IOppsett> ListAllSetups(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var returnSetupsList = new List<IOppsett>();
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // AML
                var  amlSetupsList = ListAmlSetups(null, null, t);
                returnSetupsList.AddRange(amlSetupsList);

                // Godkjenning
                var godkjenningsListe = ListGodkjenningOppsett(null, t);
                returnSetupsList.AddRange(godkjenningsListe.Select(de=>de.Value));

                // Oppfølging
                var oppfLister = ListOppfolgingOppsett(null, t);
                returnSetupsList.AddRange(oppfLister.Select(opp=>opp.Value));

                // Applikasjon
                var applks = ListApplikasjonOppsett(null, ApplicationSetupType.Employee, t);
                returnSetupsList.AddRange(applks.Select(app=>app.Value));

                // Fravaer
                var fravaer = ListFravaerOppsett(null, t);
                returnSetupsList.AddRange(fravaer.Select(fraver=>fraver.Value));

                // Prosjekt
                var prosjekts = ListProsjektOppsett(null, t);
                returnSetupsList.AddRange(prosjekts.Select(projekt=>projekt.Value));
                
                var dagligOppfoelging = ListGeneriskOppsett(null, typeof (DagligOppfoelgingOppsettCargo), t);
                returnSetupsList.AddRange(dagligOppfoelging.Select(dop=>dop.Value));
                
                var arp = ListAbsencePercentReportSetup(null, t);
                returnSetupsList.AddRange(arp.Select(perc=>perc.Value));
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure listing all setups", e);
                // Only a transaction created here is aborted; an outer transaction stays under the
                // caller's control, and the exception is rethrown with its original stack.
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

            Log.TraceExit(returnSetupsList);
            return returnSetupsList;
        }


        #region Aml oppsett

        /// <summary>
        /// Public entry point that runs the lookup on its own transaction.
        /// </summary>
        public AMLSetupCargo GetEmployeeAMLSetup(int employeeId, DateTime date)
        {
            return GetEmployeeAMLSetup(employeeId, date, null);
        }

        /// <summary>
        /// Resolves the employee's AML setup in two steps: the AML service picks the employee's
        /// setup assignment that is current at the given date, and its AMLSetupId is then loaded as
        /// a full setup cargo. Any failure in either step is rethrown wrapped in a new Exception
        /// with a fixed message, whereas the list methods here rethrow the original exception.
        /// </summary>
        internal AMLSetupCargo GetEmployeeAMLSetup(int employeeId, DateTime date, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, date, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            AMLSetupCargo returnCargo;
            try
            {
                var employeeAmlSetup = _amlService.GetCurrentEmployeeAmlSetup(employeeId, date, t);
                returnCargo = GetAmlSetupById(employeeAmlSetup.AMLSetupId, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    t.Abort();
                }

                throw new Exception("Failed to get employee aml setup", e);
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit(returnCargo);
            return returnCargo;
        }

        #endregion


        #region Absence Percent Report Setup
        /// <summary>
        /// Lists every absence percent report setup, unfiltered, on a new transaction.
        /// </summary>
        public AbsencePercentReportSetupList ListAbsencePercentReportSetup()
        {
            return ListAbsencePercentReportSetup(null, null);
        }

        /// <summary>
        /// Lists the setups for the given user on a new transaction; a null or empty userId lists
        /// all of them.
        /// </summary>
        public AbsencePercentReportSetupList ListAbsencePercentReportSetup(string userId)
        {
            return ListAbsencePercentReportSetup(userId, null);
        }

        public AbsencePercentReportSetupList
            ListAbsencePercentReportSetupWithCategoryLists(string userId)
        {
            return ListAbsencePercentReportSetupWithCategoryLists(userId, null);
        }

        /// <summary>
        /// Loads the list of setups first and then reads the full data for each one by its key, so
        /// one extra read is made per setup. The result is keyed by the OppsettId of each loaded
        /// setup, not by the key from the first list. Both reads use the same transaction.
        /// </summary>
        internal AbsencePercentReportSetupList
            ListAbsencePercentReportSetupWithCategoryLists(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            var returnList = new AbsencePercentReportSetupList();
            try
            {
                var setups = ListAbsencePercentReportSetup(userId, t);
                foreach (var setupEntry in setups)
                {
                    var setup = _setupSqlDb.GetAbsencePercentReportSetupData(setupEntry.Key, t);
                    returnList.Add(setup.OppsettId, setup);
                }
            }
            catch (Exception e)
            {
                if (transaction == null)
                {
                    t.Abort();
                }

                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit(returnList);
            return returnList;
        }

        /// <summary>
        /// Chooses the query from the user filter and returns whatever the data layer returns.
        /// </summary>
        internal AbsencePercentReportSetupList ListAbsencePercentReportSetup(string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            AbsencePercentReportSetupList setups;
            try
            {
                // Null and empty strings are treated alike: both select every setup, while any
                // other value goes through ByUserId.
                if (string.IsNullOrEmpty(userId))
                    setups = _setupSqlDb.ListAbsencePercentReportSetup(t);
                else
                    setups = _setupSqlDb.ByUserId(userId, t);
            }
            catch (Exception e)
            {
                if (transaction == null)
                {
                    t.Abort();
                }

                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit(setups);
            return setups;
        }

        
        /// <summary>
        /// Saves a setup together with its five category groups: groups 1 to 3 hold CategoriesList1
        /// to CategoriesList3, group 4 holds NotIncludedList and group 5 holds WorkHoursList. For
        /// an existing setup, the stored rows of a group are deleted first, then the setup row is
        /// saved, and then every entry of each changed group is inserted again, so a changed group
        /// is replaced as a whole. A null list leaves its group untouched. On success the cargo's
        /// change flag is cleared and the same cargo is returned.
        /// </summary>
        private AbsencePercentReportSetupCargo
            SaveAbsencePercentReportSetup(AbsencePercentReportSetupCargo aprsCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(aprsCargo, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Delete categories if empty or changed
                int setupId;
                // A new setup has no stored category rows yet, so deletion runs only for an
                // existing one. A group is cleared when its list is changed or when it is empty,
                // so an unchanged empty list removes any rows still stored and adds none.
                if (!aprsCargo.IsNew)
                {
                    setupId = aprsCargo.OppsettId;
                    if (aprsCargo.CategoriesList1 != null)
                    {
                        if (aprsCargo.CategoriesList1.IsChanged || aprsCargo.CategoriesList1.Count == 0)
                            _setupSqlDb.DeleteAbsencePercentReportSetupCategories(setupId, 1, t);
                    }
                    if (aprsCargo.CategoriesList2 != null)
                    {
                        if (aprsCargo.CategoriesList2.IsChanged || aprsCargo.CategoriesList2.Count == 0)
                            _setupSqlDb.DeleteAbsencePercentReportSetupCategories(setupId, 2, t);
                    }
                    if (aprsCargo.CategoriesList3 != null)
                    {
                        if (aprsCargo.CategoriesList3.IsChanged || aprsCargo.CategoriesList3.Count == 0)
                            _setupSqlDb.DeleteAbsencePercentReportSetupCategories(setupId, 3, t);
                    }
                    if (aprsCargo.NotIncludedList != null)
                    {
                        if (aprsCargo.NotIncludedList.IsChanged || aprsCargo.NotIncludedList.Count == 0)
                            _setupSqlDb.DeleteAbsencePercentReportSetupCategories(setupId, 4, t);
                    }
                    if (aprsCargo.WorkHoursList != null)
                    {
                        if (aprsCargo.WorkHoursList.IsChanged || aprsCargo.WorkHoursList.Count == 0)
                            _setupSqlDb.DeleteAbsencePercentReportSetupCategories(setupId, 5, t);
                    }
                }

                // Save the setup
                setupId = _setupSqlDb.SaveAbsencePercentReportSetup(aprsCargo, t);
                // The data layer returns the setup id. For a new setup it is written back into the
                // cargo, and it is the id used for the category inserts below. Example: saving a
                // new setup whose CategoriesList2 is changed and holds three entries does no
                // deletes, stores the setup, and then inserts three rows for group 2 under the
                // returned id.
                if (aprsCargo.IsNew)
                    aprsCargo.OppsettId = setupId;

                // Save any new/changed categories
                if (aprsCargo.CategoriesList1 != null && aprsCargo.CategoriesList1.IsChanged)
                {
                    // Only the CategoryId of each entry is stored; the dictionary key is not used.
                    foreach (var categoryEntry in aprsCargo.CategoriesList1)
                    {
                        var selection = categoryEntry.Value;
                        _setupSqlDb.SaveAbsencePercentReportCategories(
                            setupId, 1, selection.CategoryId, t);
                    }
                }
                if (aprsCargo.CategoriesList2 != null && aprsCargo.CategoriesList2.IsChanged)
                {
                    foreach (var categoryEntry in aprsCargo.CategoriesList2)
                    {
                        var selection = categoryEntry.Value;
                        _setupSqlDb.SaveAbsencePercentReportCategories(
                            setupId, 2, selection.CategoryId, t);
                    }
                }
                if (aprsCargo.CategoriesList3 != null && aprsCargo.CategoriesList3.IsChanged)
                {
                    foreach (var categoryEntry in aprsCargo.CategoriesList3)
                    {
                        var selection = categoryEntry.Value;
                        _setupSqlDb.SaveAbsencePercentReportCategories(
                            setupId, 3, selection.CategoryId, t);
                    }
                }
                if (aprsCargo.NotIncludedList != null && aprsCargo.NotIncludedList.IsChanged)
                {
                    foreach (var categoryEntry in aprsCargo.NotIncludedList)
                    {
                        var selection = categoryEntry.Value;
                        _setupSqlDb.SaveAbsencePercentReportCategories(
                            setupId, 4, selection.CategoryId, t);
                    }
                }
                if (aprsCargo.WorkHoursList != null && aprsCargo.WorkHoursList.IsChanged)
                {
                    foreach (var categoryEntry in aprsCargo.WorkHoursList)
                    {
                        var selection = categoryEntry.Value;
                        _setupSqlDb.SaveAbsencePercentReportCategories(
                            setupId, 5, selection.CategoryId, t);
                    }
                }
                // Cleared only after every write has succeeded; if any step throws, the flag keeps
                // its earlier value.
                aprsCargo.IsChanged = false;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Error when saving Absence Percent report setup", e);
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

            Log.TraceExit(aprsCargo);
            return aprsCargo;
        }

        #endregion

        /// <summary>
        /// Writes an audit log entry for a change to an application setup with relations. Both
        /// cargos are converted to auditable objects of the manager or employee kind, chosen by
        /// isManagerSetup, and a null cargo stays null. The diff always carries the setup id and
        /// name keys and adds the changes to the related result setups. An entry is saved under the
        /// internal system identity only when the diff reports changes. The method writes on the
        /// caller's transaction t and neither opens nor closes one.
        /// </summary>
        private void SaveApplicationSettingsWithRelationsAuditLogChanges(ApplikasjonOppsettMedRelasjonerCargo originalCargo,
            ApplikasjonOppsettMedRelasjonerCargo newCargo, bool isManagerSetup, ITransactionHelper t)
            {
                ApplicationSetupWithRelationsAuditable original;
                ApplicationSetupWithRelationsAuditable updated;

                if (isManagerSetup)
                {
                    original = originalCargo != null ? ManagerSetupAuditable.FromManagerSetup(originalCargo) : null;
                    updated = newCargo != null ? ManagerSetupAuditable.FromManagerSetup(newCargo) : null;
                }
                else
                {
                    original = originalCargo != null ? EmployeeSetupAuditable.FromEmployeeSetup(originalCargo) : null;
                    updated = newCargo != null ? EmployeeSetupAuditable.FromEmployeeSetup(newCargo) : null;
                }

                // The options take the changed, created and deleted events in that order.
                var dataType = isManagerSetup ? AuditEventType.ManagerSetupCreated : AuditEventType.EmployeeSetupCreated;
                var logType = isManagerSetup ? AuditEventType.ManagerSetupChanged : AuditEventType.EmployeeSetupChanged;
                var logTypeAdd = isManagerSetup ? AuditEventType.ManagerSetupDeleted : AuditEventType.EmployeeSetupDeleted;
                // Null-conditional access makes a missing original or new cargo count as having no
                // result setups.
                var setupRelations = GetTotalSetupsDataForAuditLog(originalCargo?.ResultatOppsettListe, newCargo?.ResultatOppsettListe);

                var options = new AuditObjectChangeOptions(logType, dataType, logTypeAdd)
                {
                    AuditKeysToAlwaysInclude =
                        new List<AuditLogDataKey>() { AuditLogDataKey.SetupId, AuditLogDataKey.Name },
                    DataMapsToAdd = new List<Dictionary<AuditLogDataKey, List<AuditLogCargoData>>> { setupRelations }
                };

                var result = original.GetAuditChanges(updated, options);

                if (result.HasChanges)
                {
                    var cargo = AuditLogService.CreateAuditLogEntry(AuditIdentity.InternalSystemIdentity(InternalSystemEnum.MinWinTid), result);
                    _auditLogService.SaveNewLogEntry(cargo, t);
                }
            }
        

        /// <summary>
        /// Diffs the result setups of the original and new lists by their values. A null list
        /// becomes an empty one, so with no original every result setup appears as added, and with
        /// no new list every one appears as deleted.
        /// </summary>
        private Dictionary<AuditLogDataKey, List<AuditLogCargoData>> GetTotalSetupsDataForAuditLog(ResultatOppsettListe originalCargo, ResultatOppsettListe newCargo)
        {
            var original = originalCargo?.Values.ToList() ?? new List<ResultatOppsettCargo>();
            var updated = newCargo?.Values.ToList() ?? new List<ResultatOppsettCargo>();

            // Changed, added and removed result setups go under the total-setup keys.
            var oldDictionary = original.GetAuditChangesForList(updated, new AuditListChangeOptions(AuditLogDataKey.TotalSetupUpdated, AuditLogDataKey.TotalSetupAdded, AuditLogDataKey.TotalSetupDeleted));

            return oldDictionary;
        }

        /// <summary>
        /// Rejects an update that turns off the default flag of a setup whose stored version is the
        /// default. With no original, as for a new setup, nothing is checked.
        /// </summary>
        private void ValidateAmlSetup(AMLSetupCargo originalSetup, AMLSetupCargo updatedSetup)
        {
            if (originalSetup != null)
            {
                if (originalSetup.DefaultSetup && !updatedSetup.DefaultSetup)
                {
                    throw new ValidationException(WinTid.DefaultWEASetupRequiredForCalculation);
                }
            }
        }

        /// <summary>
        /// Writes the update first. If the change is one that affects calculation results, it then
        /// deletes the stored AML sums of the updated setup. If that change also turns the default
        /// flag on and a default setup was passed in, the sums of that current default are deleted
        /// as well.
        /// </summary>
        private void SaveExistingAMLSetup(AMLSetupCargo originalSetup, AMLSetupCargo updatedSetup, AMLSetupCargo currentDefaultSetup, ITransactionHelper t)
        {
            _setupSqlDb.UpdateAmlSetup(updatedSetup, t);

            if (originalSetup.IsAmlSetupChangeAffectAmlCalculationResults(updatedSetup))
            {
                //Delete sums for employees connected to aml-setup
                _amlService.DeleteAmlSumsBySetupId(updatedSetup.SetupId, t);
                if (currentDefaultSetup != null && originalSetup.IsDefaultSetupTurnedOn(updatedSetup))
                {
                    //Delete sums for employees connected to current default setup
                    _amlService.DeleteAmlSumsBySetupId(currentDefaultSetup.SetupId, t);
                }
            }
        }

        /// <summary>
        /// Inserts the setup, then writes the generated id into the caller's cargo and marks the
        /// cargo as no longer new.
        /// </summary>
        private void SaveNewAMLSetup(AMLSetupCargo updatedSetup, ITransactionHelper t)
        {
            var amlSetupId = _setupSqlDb.SaveNewAmlSetup(updatedSetup, t);
            updatedSetup.SetupId = amlSetupId;
            updatedSetup.IsNew = false;
        }

    }
}
