/*
 * Saves hour allocations against personal and main projects, lists an employee's main, personal
 * and active projects, stores which projects are selected, and creates, updates or deletes
 * self-defined projects. Each public method forwards to an internal overload with a null
 * transaction. Each internal overload gets a helper from DataHelper.GetTransactionObject. It
 * aborts and finalizes that helper only when no transaction was passed in, so a caller that
 * supplies one keeps control of it. Saving personal-project hours ends by saving the main-project
 * hours with the same helper, so both writes share one transaction.
 */
#region *** Using ***

using MethodBoundaryAspect.Fody.Attributes;
using static SupportLibrary.Logging.LogHelper;
using Calmeria.Cargo;
using Calmeria.Cargo.Prosjekt;
using Calmeria.Cargo.Resultat;
using Calmeria.DataAccess;
using Calmeria.DataAccess.Prosjekt;
using Calmeria.DataAccess.Resultat;
using System;
using System.Collections.Generic;
using System.Linq;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;

#endregion

namespace Calmeria.Service.Prosjekt
{
    /// <summary>
    /// Holds no per-request state beyond one shared data-access instance, so every operation takes
    /// all its inputs as parameters.
    /// </summary>
    public class ProjectSetupService : AbstractService
    {
        #region Constructors

        public ProjectSetupService()
        {
            _log.TraceEntry();
            _log.TraceExit();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Entry point that runs the personal-project save and the following main-project save in a
        /// transaction this call opens and closes itself.
        /// </summary>
        public void SaveAllocationHoursInPersonalProject(PersonalProjectResultsCargo personligProsjektResultatCargo, DagligResultatTabellCargo dagligResultatTabellCargo, int ansattOppsettId)
        {

            this.SaveAllocationHoursInPersonalProject(personligProsjektResultatCargo, dagligResultatTabellCargo, ansattOppsettId, null);
        }

        /// <summary>
        /// When transaction is null this call owns the helper it obtains: it aborts it on failure
        /// and finalizes it in all cases. With a non-null transaction both steps are left to the
        /// caller.
        /// </summary>
        internal void SaveAllocationHoursInPersonalProject(PersonalProjectResultsCargo personligProsjektResultatCargo, DagligResultatTabellCargo dagligResultatTabellCargo, int ansattOppsettId, ITransactionHelper transaction)
        {
            _log.TraceEntry(personligProsjektResultatCargo, dagligResultatTabellCargo, ansattOppsettId, transaction);

            var transactionHelper = DataHelper.GetTransactionObject(transaction);

            try
            {

                // The incoming Resultat is a delta that is added to any hours already stored for
                // today, not a replacement value.
                var hours = personligProsjektResultatCargo.Resultat;

                // Looks up the hours already recorded for this project and employee on
                // DateTime.Today, so the target row always depends on the server's current date
                // rather than on a date in the cargo.
                var prosjektResultat = this.allocateHoursPopUpSqlDb.GetPersonalProjectHourForDate(personligProsjektResultatCargo.ProsjektNr, personligProsjektResultatCargo.AnsattNr, DateTime.Today, transactionHelper);

                // A return of -1 is treated as no existing row, so a new row is inserted with the
                // incoming Resultat as given.
                if (prosjektResultat == -1)
                {
                    this.allocateHoursPopUpSqlDb.AddAllocateHoursToPersonalProject(personligProsjektResultatCargo, transactionHelper);
                }
                else
                {
                    // Example: stored 3 and incoming -5 gives -2, which the next line clamps to 0.
                    // Stored 3 and incoming 1.5 gives 4.5.
                    hours += prosjektResultat;
                    personligProsjektResultatCargo.Resultat = hours > 0 ? hours : 0;
                    this.allocateHoursPopUpSqlDb.UpdateAllocateHoursToPersonalProject(personligProsjektResultatCargo, transactionHelper);
                }

                // Passes the already obtained helper rather than the original argument. The nested
                // call therefore sees a non-null transaction and leaves abort and finalize to this
                // method, keeping both saves atomic.
                this.SaveAllocationHoursInMainProject(dagligResultatTabellCargo, ansattOppsettId, transactionHelper);
            }

            catch (Exception exception)
            {
                _log.TraceCatch(exception);

                if (transaction == null)
                {
                    transactionHelper.Abort();
                }

                // Rethrows after the abort so the caller still sees the original failure.
                throw;
            }

            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            _log.TraceExit();
        }

        public void SaveAllocationHoursInMainProject(DagligResultatTabellCargo dagligResultatTabellCargo, int ansattOppsettId)
        {

            this.SaveAllocationHoursInMainProject(dagligResultatTabellCargo, ansattOppsettId, null);
        }

        /// <summary>
        /// Adds the incoming DagligResultatResultat to any existing daily result for the same
        /// employee, date, job and category. It inserts when none exists and updates when one does,
        /// refusing to update a locked row.
        /// </summary>
        internal void SaveAllocationHoursInMainProject(DagligResultatTabellCargo dagligResultatTabellCargo, int ansattOppsettId, ITransactionHelper transaction)
        {
            _log.TraceEntry(dagligResultatTabellCargo, transaction);

            var transactionHelper = DataHelper.GetTransactionObject(transaction);

            try
            {
                var hours = dagligResultatTabellCargo.DagligResultatResultat;
                // The category must be fixed before the lookup below, because KategoriNr is part
                // of the key used to find the existing row.
                var kanAngiTimeType = new OppsettSqlDB().GetKanAngiTimeType(ansattOppsettId, transactionHelper);
                // A setup flag of 1 selects category 1. Any other value, including 0, selects 98.
                dagligResultatTabellCargo.KategoriNr = kanAngiTimeType == 1 ? 1 : 98;
                // Reset here so IsChanged is true only when an existing row is found below. A
                // stale true from the caller would otherwise reach the update path with a null
                // resultat.
                dagligResultatTabellCargo.IsChanged = false;

                var resultat = new ResultatKorreksjonSqlDb().HentDagligResultat(dagligResultatTabellCargo.AnsattNr, dagligResultatTabellCargo.Dato, dagligResultatTabellCargo.JobbNr, dagligResultatTabellCargo.KategoriNr, transactionHelper);

                // Exactly one of the two flags ends up true: IsNew when no row exists, IsChanged
                // when one does.
                if (resultat == null)
                {
                    dagligResultatTabellCargo.IsNew = true;
                }

                else
                {
                    dagligResultatTabellCargo.IsChanged = true;
                    dagligResultatTabellCargo.IsNew = false;
                    // Example: existing 4 and incoming 2.5 gives 6.5 to write back.
                    hours += resultat.DagligResultatResultat;
                }

                if (dagligResultatTabellCargo.IsNew)
                {
                    // Wraps the single cargo in a one-entry list under key 1, because the
                    // daily-result save takes a list.
                    var resultatDagligListe = new DagligResultatTabellListe { { 1, dagligResultatTabellCargo } };

                    // Runs the insert inside the same helper, so a failure here is aborted
                    // together with anything the caller did in that transaction.
                    new ResultatKorreksjonsService().LagreDagligResultater(resultatDagligListe, transactionHelper);
                }

                if (dagligResultatTabellCargo.IsChanged)
                {
                    // A locked existing row stops the save with CouldNotSaveDataException. If this
                    // call owns the transaction it is aborted, and the exception then propagates
                    // to the caller.
                    if (resultat.IsLocked)
                    {
                        throw new CouldNotSaveDataException("Cannot update locked allocation");
                    }

                    // Clamps the summed hours at 0, so a negative delta larger than the stored
                    // value writes 0 rather than a negative total.
                    dagligResultatTabellCargo.DagligResultatResultat = hours > 0 ? hours : 0;
                    this.allocateHoursPopUpSqlDb.UpdateAllocateHoursForMainProject(dagligResultatTabellCargo, transactionHelper);
                }
            }

            catch (Exception exception)
            {
                _log.TraceCatch(exception);

                if (transaction == null)
                {
                    transactionHelper.Abort();
                }

                throw;
            }

            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            _log.TraceExit();
        }

        public List<MainProjectCargo> GetMainProjectList(long ansattNr)
        {
            return this.GetMainProjectList(ansattNr, null);
        }

        /// <summary>
        /// Read-only lookup wrapped in the same transaction pattern, so it can join a caller's
        /// transaction.
        /// </summary>
        internal List<MainProjectCargo> GetMainProjectList(long ansattNr, ITransactionHelper transaction)
        {
            _log.TraceEntry(ansattNr, transaction);
            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            // Stays null until the query succeeds. On failure the exception is rethrown, so a null
            // is never returned from a failed call.
            List<MainProjectCargo> mainProjectList = null;

            try
            {
                // Uses a fresh PersonalProjectSqlDB instance rather than the shared field.
                mainProjectList = new PersonalProjectSqlDB().ListMainProject(ansattNr, transactionHelper);
            }

            catch (Exception exception)
            {
                _log.TraceCatch(exception);

                if (transaction == null)
                {
                    transactionHelper.Abort();
                }

                throw;
            }

            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            _log.TraceExit(mainProjectList);
            return mainProjectList;

        }


        public List<PersonalProjectCargo> GetPersonalProjectList(long ansattNr)
        {
            return this.GetPersonalProjectList(ansattNr, null);
        }

        /// <summary>
        /// Same pattern as the main-project list, reading the employee's personal projects through
        /// the shared transaction logic.
        /// </summary>
        internal List<PersonalProjectCargo> GetPersonalProjectList(long ansattNr, ITransactionHelper transaction)
        {
            _log.TraceEntry(ansattNr, transaction);
            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            List<PersonalProjectCargo> personlyProjectList = null;

            try
            {
                personlyProjectList = new PersonalProjectSqlDB().ListPersonalProject(ansattNr, transactionHelper);
            }

            catch (Exception exception)
            {
                _log.TraceCatch(exception);

                if (transaction == null)
                {
                    transactionHelper.Abort();
                }

                throw;
            }

            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            _log.TraceExit(personlyProjectList);
            return personlyProjectList;

        }

        public List<ActiveProjectCargo> GetActiveProjectList(long ansattNr)
        {
            return this.GetActiveProjectList(ansattNr, null);
        }

        /// <summary>
        /// Same pattern again, returning the active projects used as input for SaveProjectSetup.
        /// </summary>
        internal List<ActiveProjectCargo> GetActiveProjectList(long ansattNr, ITransactionHelper transaction)
        {
            _log.TraceEntry(ansattNr, transaction);
            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            List<ActiveProjectCargo> activeProjectList = null;

            try
            {
                activeProjectList = new PersonalProjectSqlDB().ListActiveProjects(ansattNr, transactionHelper);
            }

            catch (Exception exception)
            {
                _log.TraceCatch(exception);

                if (transaction == null)
                {
                    transactionHelper.Abort();
                }

                throw;
            }

            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            _log.TraceExit(activeProjectList);
            return activeProjectList;

        }

        public void SaveProjectSetup(ActiveProjectCargo cargo, long ansattNr)
        {
            this.SaveProjectSetup(cargo, ansattNr, null);
        }

        /// <summary>
        /// Splits the submitted active projects into main and personal selections and rewrites the
        /// stored flags for each group separately.
        /// </summary>
        internal void SaveProjectSetup(ActiveProjectCargo cargo, long ansattNr, ITransactionHelper transaction)
        {
            _log.TraceEntry(cargo, ansattNr, transaction);
            var transactionHelper = DataHelper.GetTransactionObject(transaction);

            try
            {
                // Main-project entries contribute HovedProsjektNr and personal entries contribute
                // ProsjektNr, so each group is identified by a different number.
                var mainProjectList = cargo.ActiveProjectCargoList.Where(i => i.IsMainProject).Select(i =>i.HovedProsjektNr).ToList();
                var personlyProjectList = cargo.ActiveProjectCargoList.Where(i =>!i.IsMainProject).Select(i => i.ProsjektNr).ToList();

                var personalProjectSqlDB = new PersonalProjectSqlDB();

                // Each flag set is reset to default before the chosen values are applied, so
                // anything not in the list ends up deselected. When a group is empty both steps
                // are skipped, and that group's existing flags stay as they were.
                if (mainProjectList.Count > 0)
                {
                    personalProjectSqlDB.UpdateSystemTrayToDefault(ansattNr, transactionHelper);
                    personalProjectSqlDB.UpdateSystemTrayValue(ansattNr, mainProjectList, transactionHelper);
                }

                if (personlyProjectList.Count > 0)
                {
                    // The same reset-then-set order is used for the personal selection. Reversing
                    // the two calls would wipe out the values just written.
                    personalProjectSqlDB.UpdateValgtToDefault(ansattNr, transactionHelper);
                    personalProjectSqlDB.UpdateValgtValue(ansattNr, personlyProjectList, transactionHelper);
                }
            }

            catch (Exception exception)
            {
                _log.TraceCatch(exception);

                if (transaction == null)
                {
                    transactionHelper.Abort();
                }

                throw;
            }

            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            _log.TraceExit();
        }

        public void SaveSelfDefinedProjects(PersonalProjectCargo cargo)
        {
            this.SaveSelfDefinedProjects(cargo, null);
        }

        /// <summary>
        /// The cargo's IsNew flag alone decides between inserting a new personal project and
        /// updating an existing one, including its main-project link.
        /// </summary>
        internal void SaveSelfDefinedProjects(PersonalProjectCargo cargo, ITransactionHelper transaction)
        {
            _log.TraceEntry(cargo, transaction);
            var transactionHelper = DataHelper.GetTransactionObject(transaction);

            try
            {
                var personalProjectSqlDB = new PersonalProjectSqlDB();

                if (cargo.IsNew)
                {
                    personalProjectSqlDB.NewPersonligProsjekt(cargo, transactionHelper);
                }

                else
                {
                    personalProjectSqlDB.UpdatePersonligProsjektWithMainProject(cargo, transactionHelper);
                }
                
            }

            catch (Exception exception)
            {
                _log.TraceCatch(exception);

                if (transaction == null)
                {
                    transactionHelper.Abort();
                }

                throw;
            }

            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            _log.TraceExit();
        }

        public int DeleteSelfDefinedProjects(long ansattNr, int prosjektNr)
        {
            return this.DeleteSelfDefinedProjects(ansattNr, prosjektNr, null);

        }

        /// <summary>
        /// Deletes the project's result rows first and then the project itself, in one transaction,
        /// so a failure in either step can be aborted as a unit.
        /// </summary>
        internal int DeleteSelfDefinedProjects(long ansattNr, int prosjektNr, ITransactionHelper transaction)
        {
            _log.TraceEntry(ansattNr, prosjektNr, transaction);
            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            // Returned only after both deletes succeed, because any exception is rethrown.
            var result = 0;
            try
            {
                var personalProjectSqlDB = new PersonalProjectSqlDB();

                personalProjectSqlDB.DeletePersonligProsjektResultat(ansattNr, prosjektNr, transactionHelper);
                // The method returns whatever DeletePersonligProsjekt returns. The result-row
                // delete's return value is not used.
                result = personalProjectSqlDB.DeletePersonligProsjekt(ansattNr, prosjektNr, transactionHelper);

            }

            catch (Exception exception)
            {
                _log.TraceCatch(exception);

                if (transaction == null)
                {
                    transactionHelper.Abort();
                }

                throw;
            }

            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            _log.TraceExit();
            return result;
        }

        #endregion Methods

        #region Private fields

        /// <summary>
        /// One static tracer is shared by all instances and is used for entry, exit and catch
        /// tracing in every method.
        /// </summary>
        private static readonly ITraceLog _log = LogHelper.GetTraceLogger(typeof(ProjectSetupService));

        /// <summary>
        /// Created once per service instance and used only by the two allocation-saving paths. The
        /// listing, setup and self-defined project methods create their own PersonalProjectSqlDB.
        /// </summary>
        private readonly PersonalProjectSqlDB allocateHoursPopUpSqlDb = new();

        #endregion Private fields
    }
}
