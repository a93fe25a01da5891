/*
 * Service layer over ExternalProjectsIntegrationSqlDb for project groups and their members,
 * project dependencies, category and project properties, project allocations, allocation logs and
 * a manager's day approval. Most methods trace entry and exit and hand their arguments to the
 * data-access object. Methods with a transaction parameter either pass it straight through or pass
 * it to DataHelper.GetTransactionObject. When they use GetTransactionObject and the caller passed
 * null, the method aborts its own transaction on failure and finalizes it in a finally block.
 * Parameterless public overloads pass null, so each such call runs in its own transaction. Manager
 * day approval also reads the employee's day through RegistreringService and updates allocation
 * status through ProsjektService inside the same transaction, and saving an allocation log through
 * the public overload raises a static event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using Calmeria.Cargo.ExternalProjectsIntegration;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.Godkjenning;
using Calmeria.DataAccess.ExternalProjectsIntegration;
using Calmeria.Service.Prosjekt;

namespace Calmeria.Service.ExternalProjectsIntegration
{
    public class ExternalProjectsIntegrationService
    {
        /// <summary>
        /// A single tracer shared by all instances; most methods bracket their work with
        /// TraceEntry/TraceExit and log failures with TraceCatch before rethrowing.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(ExternalProjectsIntegrationService));

        /// <summary>
        /// Payload of ProjectAllocationLogged: only the position id of the log that was saved.
        /// </summary>
        public class ExternalProjectIntegrationEventArgs : EventArgs
        {
            public long PositionId { get; set; }
        }

        /// <summary>
        /// Static, so a handler subscribed once hears saves from every instance of the service; the
        /// sender passed to it is the instance that saved the log.
        /// </summary>
        public static event EventHandler<ExternalProjectIntegrationEventArgs> ProjectAllocationLogged;

        /// <summary>
        /// Raised only from the public SaveProjectAllocationsLog after the save has returned, so a
        /// failed save raises nothing; the null-conditional invoke makes it a no-op when nobody is
        /// subscribed.
        /// </summary>
        protected virtual void OnProjectAllocationLogged(long positionId)
        {
            ProjectAllocationLogged?.Invoke(this, new ExternalProjectIntegrationEventArgs
            {
                PositionId = positionId
            });
        }

        #region infrastructure
        /// <summary>
        /// Created once in the constructor and used by every data call; the service holds no other
        /// per-instance state.
        /// </summary>
        private readonly ExternalProjectsIntegrationSqlDb _externalProjectsIntegrationSqlDb;

        /// <summary>
        /// Compared with the string ProjectAllocationDayCargo.DayStatus in manager day approval,
        /// not with the ProjectAllocationStatus enum used for allocations.
        /// </summary>
        private const string NotApproved = "not_approved";
        private const string EmployeeApproved = "employee_approved";

        public ExternalProjectsIntegrationService()
        {
            Log.TraceEntry();

            _externalProjectsIntegrationSqlDb = new ExternalProjectsIntegrationSqlDb();

            Log.TraceExit();
        }

        /// <summary>
        /// Plain pass-through: the given transaction goes to the data layer as it is, with no local
        /// transaction, abort or finalize here, so the caller owns commit and rollback.
        /// </summary>
        public void InsertEmployeeProjectGroup(int employeeId, string projectGroupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { employeeId, projectGroupId, transaction });
            
            _externalProjectsIntegrationSqlDb.InsertEmployeeProjectGroup(employeeId, projectGroupId, transaction);
            
            Log.TraceExit();
        }

        /// <summary>
        /// Removes all project-group links for the employee in the caller's transaction; nothing
        /// here re-adds any.
        /// </summary>
        public void DeleteEmployeeProjectGroups(int employeeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { employeeId, transaction });
            
            _externalProjectsIntegrationSqlDb.DeleteEmployeeProjectGroups(employeeId, transaction);
            
            Log.TraceExit();
        }

        /// <summary>
        /// Pass-through like InsertEmployeeProjectGroup, linking one project to one group in the
        /// caller's transaction.
        /// </summary>
        public void InsertProjectGroupProject(string projectGroupId, string projectId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { projectGroupId, projectId, transaction });
            
            _externalProjectsIntegrationSqlDb.InsertProjectGroupProject(projectGroupId, projectId, transaction);
            
            Log.TraceExit();
        }

        public void DeleteProjectGroupProjects(string projectGroupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { projectGroupId, transaction });
            
            _externalProjectsIntegrationSqlDb.DeleteProjectGroupProjects(projectGroupId, transaction);
            
            Log.TraceExit();
        }

        /// <summary>
        /// Clears the dependency rows of one project in the caller's transaction;
        /// SaveProjectDependency adds them one at a time.
        /// </summary>
        public void DeleteProjectDependencies(string projectId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { projectId, transaction });
            
            _externalProjectsIntegrationSqlDb.DeleteProjectDependencies(projectId, transaction);
            
            Log.TraceExit();
        }

        /// <summary>
        /// Stores one dependency of the given type between the project and the dependent id,
        /// passing the caller's transaction unchanged.
        /// </summary>
        public void SaveProjectDependency(string type, string projectId, string dependentId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { type, projectId, dependentId, transaction });
            
            _externalProjectsIntegrationSqlDb.SaveProjectDependency(type, projectId, dependentId, transaction);
            
            Log.TraceExit();
        }

        public void SaveProjectCategoryProperties(string categoryId, bool useInCalculation, bool descriptionRequired, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { categoryId, useInCalculation, transaction });

            // Delete followed by insert means the category ends up with one properties row. When
            // no transaction is passed in, a local one is created and finalized here. An
            // exception between the delete and the insert aborts the local transaction before
            // it reaches FinalizeTransaction.
            ITransactionHelper localTransaction = DataHelper.GetTransactionObject(transaction);
            try
            {
                DeleteProjectCategoryProperties(categoryId, localTransaction);
                InsertProjectCategoryProperties(categoryId, useInCalculation, descriptionRequired, localTransaction);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) // if created local transaction, abort transaction
                    localTransaction.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    localTransaction.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        public void DeleteProjectCategoryProperties(string categoryId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { categoryId, transaction });
            
            _externalProjectsIntegrationSqlDb.DeleteProjectCategoryProperties(categoryId, transaction);
            
            Log.TraceExit();
        }

        public void InsertProjectCategoryProperties(string categoryId, bool useInCalculation, bool descriptionRequired, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { categoryId, useInCalculation, descriptionRequired, transaction });
            
            _externalProjectsIntegrationSqlDb.InsertProjectCategoryProperties(categoryId, useInCalculation, descriptionRequired, transaction);
            
            Log.TraceExit();
        }

        /// <summary>
        /// Upsert by lookup: the existence check, the update and the insert all get the same
        /// transaction argument, so with a caller transaction the check sees that transaction's own
        /// earlier writes.
        /// </summary>
        public void SaveProjectGroup(string projectGroupId, string projectGroupName, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { projectGroupId, projectGroupName, transaction });

            if (IsExistingProjectGroup(projectGroupId, transaction))
            {
                UpdateProjectGroup(projectGroupId, projectGroupName, transaction);
            }
            else
            {
                InsertProjectGroup(projectGroupId, projectGroupName, transaction);
            }

            Log.TraceExit();
        }

        /// <summary>
        /// The data layer's answer is returned unchanged; no local transaction is opened here.
        /// </summary>
        public bool IsExistingProjectGroup(string projectGroupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { projectGroupId, transaction });
            Log.TraceExit();
            return _externalProjectsIntegrationSqlDb.IsExistingProjectGroup(projectGroupId, transaction);
        }
      
        /// <summary>
        /// Inserts without an existence check; SaveProjectGroup is the path that checks first.
        /// </summary>
        public void InsertProjectGroup(string projectGroupId, string projectGroupName, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { projectGroupId, projectGroupName });
            
            _externalProjectsIntegrationSqlDb.InsertProjectGroup(projectGroupId, projectGroupName, transaction);
            
            Log.TraceExit();
        }

        public void UpdateProjectGroup(string projectGroupId, string projectGroupName, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { projectGroupId, projectGroupName, transaction });
            
            _externalProjectsIntegrationSqlDb.UpdateProjectGroup(projectGroupId, projectGroupName, transaction);
            
            Log.TraceExit();
        }

        /// <summary>
        /// Public entry point: passing null makes the internal overload run the read in its own
        /// short transaction.
        /// </summary>
        public Dictionary<string, ProjectCategoryPropertiesCargo> MapProjectCategoryIdToProjectCategoryProperties()
        {
            return MapProjectCategoryIdToProjectCategoryProperties(null);
        }

        /// <summary>
        /// Returns the category-id-to-properties map that the data layer builds; no keys are added
        /// or filtered here.
        /// </summary>
        internal Dictionary<string, ProjectCategoryPropertiesCargo> MapProjectCategoryIdToProjectCategoryProperties(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction });
            
            // GetTransactionObject yields the transaction this method uses; when the caller passed
            // null, this method owns it, which is why every abort and finalize below is guarded by
            // transaction == null.
            ITransactionHelper localTransaction = DataHelper.GetTransactionObject(transaction);
            Dictionary<string, ProjectCategoryPropertiesCargo> projectCategoriesProps;
            try
            {
                projectCategoriesProps = _externalProjectsIntegrationSqlDb.MapProjectCategoryIdToProjectCategoryProperties(localTransaction);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) // if created local transaction, abort transaction
                    localTransaction.Abort();
                throw;
            }
            finally
            {
                // A caller-supplied transaction is left open so the caller can go on using it and
                // decide its outcome.
                if (transaction == null) // if is not participating in other transaction
                    localTransaction.FinalizeTransaction();
            }

            Log.TraceExit(projectCategoriesProps);
            return projectCategoriesProps;
        }

        /// <summary>
        /// Own-transaction overload of the dependency listing.
        /// </summary>
        public List<ProjectDependencyCargo> ListProjectDependencies()
        {
            return ListProjectDependencies(null);
        }

        internal List<ProjectDependencyCargo> ListProjectDependencies(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction });
            
            ITransactionHelper localTransaction = DataHelper.GetTransactionObject(transaction);

            List<ProjectDependencyCargo> projectDependenciesList;
            try
            {
                projectDependenciesList = _externalProjectsIntegrationSqlDb.ListProjectDependencies(localTransaction);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) // if created local transaction, abort transaction
                    localTransaction.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) // if is not participating in other transaction
                    localTransaction.FinalizeTransaction();
            }

            Log.TraceExit(projectDependenciesList);
            return projectDependenciesList;
        }

        public List<ProjectAllocationCargo> ListProjectAllocationsForPeriod(long positionId, DateTime fromDate, DateTime toDate)
        {
            return ListProjectAllocationsForPeriod(positionId, fromDate, toDate, null);
        }

        /// <summary>
        /// Reads the allocations of one position between fromDate and toDate; unlike the save, the
        /// dates are passed on with their time part.
        /// </summary>
        internal List<ProjectAllocationCargo> ListProjectAllocationsForPeriod(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionId, fromDate, toDate, transaction });
            
            ITransactionHelper localTransaction = DataHelper.GetTransactionObject(transaction);

            List<ProjectAllocationCargo> projectDependenciesList;
            try
            {
                projectDependenciesList = _externalProjectsIntegrationSqlDb.ListProjectAllocationsForPeriod(positionId, fromDate, toDate, localTransaction);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) // if created local transaction, abort transaction
                    localTransaction.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) // if is not participating in other transaction
                    localTransaction.FinalizeTransaction();
            }

            Log.TraceExit(projectDependenciesList);
            return projectDependenciesList;
        }

        /// <summary>
        /// Public overload: the whole replace runs in one transaction created for this call.
        /// </summary>
        public void SaveProjectAllocationsForPeriod(List<ProjectAllocationCargo> allocations, long positionId, DateTime fromDate, DateTime toDate)
        {
            SaveProjectAllocationsForPeriod(allocations, positionId, fromDate, toDate, null);
        }

        /// <summary>
        /// Replaces the editable allocations of a position in a period: both delete calls and every
        /// insert use one transaction, so with a local transaction a failure part-way aborts it
        /// rather than finalizing a half-replaced period.
        /// </summary>
        internal void SaveProjectAllocationsForPeriod(List<ProjectAllocationCargo> allocations, long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { allocations, positionId, fromDate, toDate, transaction });

            // Checked before any transaction is created, so a null list opens nothing that would
            // need aborting.
            if (allocations == null)
            {
                throw new ArgumentNullException(nameof(allocations));
            }

            ITransactionHelper localTransaction = DataHelper.GetTransactionObject(transaction);
            
            // Make sure dates are dates
            fromDate = fromDate.Date;
            // With the time part dropped, a range given as 14:30 to 09:00 becomes midnight to
            // midnight for both the deletes and the inserts.
            toDate = toDate.Date;
            try
            {
                // Only the NotApproved and EmployeeApproved rows of the period are cleared; rows
                // in any other status stay in the database untouched.
                _externalProjectsIntegrationSqlDb.DeleteProjectAllocationsForPeriod(ProjectAllocationStatus.NotApproved, positionId, fromDate, toDate, localTransaction);

                _externalProjectsIntegrationSqlDb.DeleteProjectAllocationsForPeriod(ProjectAllocationStatus.EmployeeApproved, positionId, fromDate, toDate, localTransaction);

                // Example: given 4 hours NotApproved, 0 hours EmployeeApproved, and 3 hours in
                // another status, only the first is inserted; the zero row and the third-status
                // row are dropped, matching the two statuses deleted above.
                var allocationsToUpdateInDatabase = allocations
                    .Where(alloc => alloc.AllocatedHours != 0)
                    .Where(alloc => alloc.Status == ProjectAllocationStatus.NotApproved || alloc.Status == ProjectAllocationStatus.EmployeeApproved);
                
                foreach (var allocation in allocationsToUpdateInDatabase)
                {
                    // Each inserted allocation gets a fresh id, and this assignment writes into
                    // the caller's own cargo objects, so after the call they carry the ids that
                    // were stored.
                    allocation.Id = Guid.NewGuid();
                    _externalProjectsIntegrationSqlDb.CreateProjectAllocation(allocation, localTransaction);
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) // if created local transaction, abort transaction
                    localTransaction.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) // if is not participating in other transaction
                    localTransaction.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Public entry point for a manager's approval of one employee day, run in its own
        /// transaction.
        /// </summary>
        public void SetProjectAllocationDayApprovalByManager(ProjectAllocationDayCargo projectAllocationDay, string managerUsername)
        {
            SetProjectAllocationDayApprovalByManager(projectAllocationDay, managerUsername, null);
        }

        /// <summary>
        /// Private, so it is reached only through the public overload; the day read, the status
        /// update and the approval write share one transaction and commit or abort together.
        /// </summary>
        private void SetProjectAllocationDayApprovalByManager(ProjectAllocationDayCargo projectAllocationDay, string managerUsername, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { projectAllocationDay, managerUsername, transaction });
            
            ITransactionHelper localTransaction = DataHelper.GetTransactionObject(transaction);

            try
            {
                var projectService = new ProsjektService();
                var registreringService = new RegistreringService();
                // Reads the employee's registration day in the same transaction, so a
                // caller-supplied transaction would see its own uncommitted changes.
                var date = registreringService.HentAnsattDato(projectAllocationDay.EmployeeId, projectAllocationDay.Date, localTransaction);
                var dayStatusMapper = new DayStatusMapper();
                // Per the message, Godkjent == 1 marks an employee-approved day; any other value
                // throws before anything is written, and the mapper only turns the value into
                // readable text for the message.
                if (date.Godkjent != 1)
                {
                    throw new WinTidApplicationException(string.Format("Operation not allowed, day is not employee approved, but is: {0}", dayStatusMapper.GetDayStatusString(date.Godkjent)));
                }

                // Example: DayStatus "not_approved" gives value false, any other string except
                // "employee_approved" gives true, and "employee_approved" skips the status call
                // entirely.
                if (projectAllocationDay.DayStatus != EmployeeApproved)
                {
                    bool value = projectAllocationDay.DayStatus != NotApproved;
                    // From and to are both the given date, so only that single day's allocation
                    // status changes, at the employee approval level.
                    projectService.SetAllocationStatusForPositionInInterval(projectAllocationDay.EmployeeId,
                        projectAllocationDay.Date, projectAllocationDay.Date, value, managerUsername, ApprovalLevelEnum.Employee,
                        true, true, false, localTransaction);
                }

                // Reached for every status once the day check passes, and after the status update,
                // so both writes share the outcome of the transaction.
                _externalProjectsIntegrationSqlDb.SetProjectAllocationDayApproval(projectAllocationDay, localTransaction);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) // if created local transaction, abort transaction
                    localTransaction.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) // if is not participating in other transaction
                    localTransaction.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Public overload: moves allocations from status src to dest in its own transaction.
        /// </summary>
        public void UpdateProjectAllocationApprovalsForPeriod(ProjectAllocationStatus src, ProjectAllocationStatus dest, long positionId, DateTime from, DateTime to)
        {
            UpdateProjectAllocationApprovalsForPeriod(src, dest, positionId, from, to, null);
        }

        /// <summary>
        /// Which rows match src and how the period bounds are applied is left to the data layer;
        /// the dates are passed on with their time part.
        /// </summary>
        internal void UpdateProjectAllocationApprovalsForPeriod(ProjectAllocationStatus src, ProjectAllocationStatus dest, long positionId, DateTime from, DateTime to, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { src, dest, positionId, from, to, transaction });

            ITransactionHelper localTransaction = DataHelper.GetTransactionObject(transaction);
            try
            {
                _externalProjectsIntegrationSqlDb.UpdateProjectAllocationApprovalsForPeriod(src, dest, positionId, from, to, localTransaction);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) // if created local transaction, abort transaction
                    localTransaction.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) // if is not participating in other transaction
                    localTransaction.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        public List<Tuple<DateTime, string>> ListNonManagerApprovedProjectAllocationsLogsForPosition(long positionId)
        {
            return ListNonManagerApprovedProjectAllocationsLogsForPosition(positionId, null);
        }

        /// <summary>
        /// Returns the data layer's list of (date, text) pairs for the position unchanged.
        /// </summary>
        internal List<Tuple<DateTime, string>> ListNonManagerApprovedProjectAllocationsLogsForPosition(long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionId, transaction });
            
            ITransactionHelper localTransaction = DataHelper.GetTransactionObject(transaction);
            List<Tuple<DateTime, string>> list;
            try
            {
                list = _externalProjectsIntegrationSqlDb.ListNonManagerApprovedProjectAllocationsLogsForPosition(positionId, localTransaction);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) // if created local transaction, abort transaction
                    localTransaction.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) // if is not participating in other transaction
                    localTransaction.FinalizeTransaction();
            }
            Log.TraceExit(list);
            return list;
        }

        public List<ProjectAllocationLogCargo> ListAllProjectAllocationsLogs(long positionId)
        {
            return ListAllProjectAllocationsLogs(positionId, null);
        }

        /// <summary>
        /// Same own-or-caller transaction handling as the other reads, returning every allocation
        /// log of the position.
        /// </summary>
        internal List<ProjectAllocationLogCargo> ListAllProjectAllocationsLogs(long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionId, transaction });
            
            ITransactionHelper localTransaction = DataHelper.GetTransactionObject(transaction);
            List<ProjectAllocationLogCargo> list;
            try
            {
                list = _externalProjectsIntegrationSqlDb.ListAllProjectAllocationsLogs(positionId, localTransaction);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) // if created local transaction, abort transaction
                    localTransaction.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) // if is not participating in other transaction
                    localTransaction.FinalizeTransaction();
            }
            Log.TraceExit(list);
            return list;
        }

        /// <summary>
        /// The event fires only after the save returns; if the internal overload throws, the
        /// exception propagates and no subscriber is told. Callers that pass their own transaction
        /// through the internal overload raise no event.
        /// </summary>
        public void SaveProjectAllocationsLog(ProjectAllocationLogCargo allocationsLog)
        {
            SaveProjectAllocationsLog(allocationsLog, null);
            OnProjectAllocationLogged(allocationsLog.PositionId);
        }

        /// <summary>
        /// Null is rejected before a transaction is created, so nothing needs aborting for that
        /// case.
        /// </summary>
        internal void SaveProjectAllocationsLog(ProjectAllocationLogCargo allocationsLog, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { allocationsLog, transaction });

            if (allocationsLog == null)
            {
                throw new ArgumentNullException(nameof(allocationsLog));
            }

            ITransactionHelper localTransaction = DataHelper.GetTransactionObject(transaction);

            try
            {
                // A single insert, but wrapped like the rest so a local transaction is aborted on
                // failure.
                _externalProjectsIntegrationSqlDb.CreateProjectAllocationLog(allocationsLog, localTransaction);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) // if created local transaction, abort transaction
                    localTransaction.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) // if is not participating in other transaction
                    localTransaction.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Public overload: updates the log statuses for the handled days in its own transaction.
        /// </summary>
        public void HandleProjectAllocationLogStatuses(long positionId, List<DateTime> handledDays)
        {
            HandleProjectAllocationLogStatuses(positionId, handledDays, null);
        }

        internal void HandleProjectAllocationLogStatuses(long positionId, List<DateTime> handledDates, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionId, handledDates, transaction });

            // An empty list returns before any transaction is created, so there is no database
            // round trip and nothing to finalize.
            if (handledDates.Count == 0)
            {
                return;
            }
            
            ITransactionHelper localTransaction = DataHelper.GetTransactionObject(transaction);

            try
            {
                // The whole date list goes to the data layer in one call within one transaction.
                _externalProjectsIntegrationSqlDb.HandleProjectAllocationLogStatuses(positionId, handledDates, localTransaction);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) // if created local transaction, abort transaction
                    localTransaction.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) // if is not participating in other transaction
                    localTransaction.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        public void SaveProjectProperties(string projectId, bool activityRequired, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { projectId, activityRequired, transaction });

            // Same delete-then-insert replacement as for category properties, with an abort on
            // failure and a finally.
            ITransactionHelper localTransaction = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Delete must run before insert: in the reverse order the delete would also remove
                // the newly inserted row.
                DeleteProjectProperties(projectId, localTransaction);
                InsertProjectProperties(projectId, activityRequired, localTransaction);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) // if created local transaction, abort transaction
                    localTransaction.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    localTransaction.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Pass-through insert in the caller's transaction; SaveProjectProperties adds the
        /// delete-first replacement around it.
        /// </summary>
        public void InsertProjectProperties(string projectId, bool activityRequired, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { projectId, activityRequired, transaction });
            
            _externalProjectsIntegrationSqlDb.InsertProjectProperties(projectId, activityRequired, transaction);
            
            Log.TraceExit();
        }

        /// <summary>
        /// Removes the properties of one project in the caller's transaction, with no local
        /// transaction handling.
        /// </summary>
        public void DeleteProjectProperties(string projectId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { projectId, transaction });
            
            _externalProjectsIntegrationSqlDb.DeleteProjectProperties(projectId, transaction);
            
            Log.TraceExit();
        }

        public List<ProjectCargo> ListProjectsForEmployee(int employeeId)
        {
            return ListProjectsForEmployee(employeeId, null);
        }

        /// <summary>
        /// Lists the projects of an employee in its own or the caller's transaction, returning the
        /// data layer's list unchanged.
        /// </summary>
        internal List<ProjectCargo> ListProjectsForEmployee(int employeeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { employeeId, transaction });
            
            ITransactionHelper localTransaction = DataHelper.GetTransactionObject(transaction);

            List<ProjectCargo> projects;
            try
            {
                projects = _externalProjectsIntegrationSqlDb.ListProjectsForEmployee(employeeId, localTransaction);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null) // if created local transaction, abort transaction
                    localTransaction.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) // if is not participating in other transaction
                    localTransaction.FinalizeTransaction();
            }

            Log.TraceExit(projects);
            return projects;
        }

        public Dictionary<string, ProjectPropertiesCargo> MapProjectIdToProjectProperties()
        {
            return MapProjectIdToProjectProperties(null);
        }

        /// <summary>
        /// There is no catch block here: an exception goes straight to the caller, and the finally
        /// still finalizes a local transaction without calling Abort first.
        /// </summary>
        internal Dictionary<string, ProjectPropertiesCargo> MapProjectIdToProjectProperties(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction });
            
            ITransactionHelper localTransaction = DataHelper.GetTransactionObject(transaction);
            Dictionary<string, ProjectPropertiesCargo> projectDependencyProperties;
            try
            {
                projectDependencyProperties = _externalProjectsIntegrationSqlDb.MapProjectIdToProjectProperties(localTransaction);
            }
            finally
            {
                if (transaction == null) // if is not participating in other transaction
                    localTransaction.FinalizeTransaction();
            }

            Log.TraceExit(projectDependencyProperties);
            return projectDependencyProperties;
        }

        public ProjectPropertiesCargo GetProjectProperties(string projectId)
        {
            return GetProjectProperties(projectId, null);
        }
        
        /// <summary>
        /// Same try/finally shape as MapProjectIdToProjectProperties, with no catch and no abort;
        /// the data layer's result, whatever it returns for an unknown project id, is returned as
        /// it is.
        /// </summary>
        internal ProjectPropertiesCargo GetProjectProperties(string projectId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction, projectId });

            ITransactionHelper localTransaction = DataHelper.GetTransactionObject(transaction);
            ProjectPropertiesCargo projectPropertiesCargo;
            try
            {
                projectPropertiesCargo = _externalProjectsIntegrationSqlDb.GetProjectProperties(projectId, localTransaction);
            }
            finally
            {
                if (transaction == null) // if is not participating in other transaction
                    localTransaction.FinalizeTransaction();
            }
            Log.TraceExit(projectPropertiesCargo);
            return projectPropertiesCargo;
        }
        #endregion
    }
}
