/*
 * Reads and writes the link tables between employees, project groups and projects, along with
 * project dependencies, category and project properties, per-position project allocations and
 * their day logs. Each method that runs SQL gets an IDataHelper from
 * DataHelper.GetDataHelperObject. It builds the SQL text with placeholders from
 * DataHelper.GetParameterName and binds values under the same names with DataHelper.GetParameter.
 * The statement then runs in the caller's ITransactionHelper or, where a method checks for null,
 * without one. Reads go through a typed reader wrapped around the IDataReader into cargo objects,
 * lists or dictionaries, and the reader is closed on every exit path. The class holds only the
 * static trace logger, so any ordering between calls comes from the caller's transaction.
 */
using Dapper;
using Calmeria.Cargo.ExternalProjectsIntegration;
using Calmeria.DataAccess.Felles;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using System.Collections.Generic;
using System;

namespace Calmeria.DataAccess.ExternalProjectsIntegration
{
    /// <summary>
    /// Holds no instance fields of its own, so each call works only from its arguments and the
    /// database.
    /// </summary>
    public class ExternalProjectsIntegrationSqlDb : AbstractDataAccess
    {
        /// <summary>
        /// Static trace logger shared by all methods; every public method brackets its work with
        /// TraceEntry and TraceExit, and most catch blocks report through TraceCatch before
        /// throwing a wrapped exception.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(ExternalProjectsIntegrationSqlDb));

        /// <summary>
        /// Adds one employee-to-group link row without checking for an existing pair, so whether a
        /// repeated pair is refused depends on the table's constraints; database errors propagate
        /// unwrapped.
        /// </summary>
        public void InsertEmployeeProjectGroup(int employeeId, string projectGroupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { employeeId, projectGroupId, transaction });

            // The helper is fetched on each call; nothing is cached on the instance.
            IDataHelper dh = DataHelper.GetDataHelperObject();

            // The placeholder names built here must match the names given to GetParameter below;
            // renaming only one side leaves a placeholder without a bound value.
            string sql1 = "INSERT INTO employees_project_groups (employee_id, project_group_id) " +
                "VALUES (" + DataHelper.GetParameterName("employeeId") + ", " + DataHelper.GetParameterName("projectGroupId") + ")";

            //Execute
            dh.ExecuteNonQuery(transaction, System.Data.CommandType.Text, sql1,
                               DataHelper.GetParameter("employeeId", employeeId),
                               DataHelper.GetParameter("projectGroupId", projectGroupId));

            Log.TraceExit();
        }

        /// <summary>
        /// Removes every group link of the employee in one statement, and zero matching rows is not
        /// an error. When it is followed by InsertEmployeeProjectGroup calls in the same
        /// transaction, a rollback restores the earlier links.
        /// </summary>
        public void DeleteEmployeeProjectGroups(int employeeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { employeeId, transaction });

            IDataHelper dh = DataHelper.GetDataHelperObject();

            string sql1 = "DELETE FROM employees_project_groups WHERE employee_id = " + DataHelper.GetParameterName("employeeId");

            //Execute
            dh.ExecuteNonQuery(transaction, System.Data.CommandType.Text, sql1,
                               DataHelper.GetParameter("employeeId", employeeId));

            Log.TraceExit();
        }

        /// <summary>
        /// Adds one project to a project group; like the employee link, it makes no duplicate check
        /// and lets database errors through unwrapped.
        /// </summary>
        public void InsertProjectGroupProject(string projectGroupId, string projectId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { projectGroupId, projectId, transaction });

            IDataHelper dh = DataHelper.GetDataHelperObject();

            string sql1 = "INSERT INTO project_groups_projects (project_group_id, project_id) " +
                "VALUES (" + DataHelper.GetParameterName("projectGroupId") + ", " + DataHelper.GetParameterName("projectId") + ")";

            //Execute
            dh.ExecuteNonQuery(transaction, System.Data.CommandType.Text, sql1,
                               DataHelper.GetParameter("projectGroupId", projectGroupId),
                               DataHelper.GetParameter("projectId", projectId));

            Log.TraceExit();
        }

        /// <summary>
        /// Clears all project links of one group, the counterpart of InsertProjectGroupProject when
        /// a group's project list is rebuilt.
        /// </summary>
        public void DeleteProjectGroupProjects(string projectGroupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { projectGroupId, transaction });

            IDataHelper dh = DataHelper.GetDataHelperObject();

            string sql1 = "DELETE FROM project_groups_projects WHERE project_group_id = " + DataHelper.GetParameterName("projectGroupId");

            //Execute
            dh.ExecuteNonQuery(transaction, System.Data.CommandType.Text, sql1,
                               DataHelper.GetParameter("projectGroupId", projectGroupId));

            Log.TraceExit();
        }

        /// <summary>
        /// Deletes only rows where the project is the owning project_id; rows that name it just as
        /// dependent_id stay in place.
        /// </summary>
        public void DeleteProjectDependencies(string projectId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { projectId, transaction });

            IDataHelper dh = DataHelper.GetDataHelperObject();

            string sql1 = "DELETE FROM projects_dependencies WHERE project_id = " + DataHelper.GetParameterName("projectId");

            //Execute
            dh.ExecuteNonQuery(transaction, System.Data.CommandType.Text, sql1,
                               DataHelper.GetParameter("projectId", projectId));

            Log.TraceExit();
        }

        /// <summary>
        /// Despite the Save name it only inserts, never updates, so saving the same type, project
        /// and dependent twice gives two rows unless a table constraint refuses the second.
        /// </summary>
        public void SaveProjectDependency(string type, string projectId, string dependentId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { type, projectId, dependentId, transaction });

            IDataHelper dh = DataHelper.GetDataHelperObject();

            string sql1 = "INSERT INTO projects_dependencies (dependency_type, project_id, dependent_id) " +
                "VALUES (" + DataHelper.GetParameterName("type") + ", " + DataHelper.GetParameterName("projectId") + ", " + DataHelper.GetParameterName("dependentId") + ")";

            //Execute
            dh.ExecuteNonQuery(transaction, System.Data.CommandType.Text, sql1,
                               DataHelper.GetParameter("type", type),
                               DataHelper.GetParameter("projectId", projectId),
                               DataHelper.GetParameter("dependentId", dependentId));

            Log.TraceExit();
        }

        /// <summary>
        /// Deletes the properties rows of one category; together with
        /// InsertProjectCategoryProperties in one transaction it replaces them.
        /// </summary>
        public void DeleteProjectCategoryProperties(string categoryId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { categoryId, transaction });

            IDataHelper dh = DataHelper.GetDataHelperObject();

            string sql1 = "DELETE FROM project_category_properties WHERE category_id = " + DataHelper.GetParameterName("categoryId");

            //Execute
            dh.ExecuteNonQuery(transaction, System.Data.CommandType.Text, sql1,
                               DataHelper.GetParameter("categoryId", categoryId));

            Log.TraceExit();
        }
        
        /// <summary>
        /// Both flags are bound as bool parameters; how they map onto the column types is left to
        /// the data helper and the provider.
        /// </summary>
        public void InsertProjectCategoryProperties(string categoryId, bool useInCalculation, bool descriptionRequired, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { categoryId, useInCalculation, descriptionRequired, transaction });

            IDataHelper dh = DataHelper.GetDataHelperObject();

            string sql1 = "INSERT INTO project_category_properties (category_id, use_in_calculation, description_required) " +
                "VALUES (" + DataHelper.GetParameterName("categoryId") + ", " + DataHelper.GetParameterName("useInCalculation") + ", " + DataHelper.GetParameterName("descriptionRequired") + ")";

            //Execute
            dh.ExecuteNonQuery(transaction, System.Data.CommandType.Text, sql1,
                               DataHelper.GetParameter("categoryId", categoryId),
                               DataHelper.GetParameter("useInCalculation", useInCalculation),
                               DataHelper.GetParameter("descriptionRequired", descriptionRequired));

            Log.TraceExit();
        }

        /// <summary>
        /// Upserts a project group by first probing with IsExistingProjectGroup, then either
        /// renaming or inserting. Both steps use the same transaction argument, so the probe sees
        /// rows written earlier in that transaction. Example: an id already present only has its
        /// name changed, while a new id gets a new row with id and name.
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
        /// SELECT 1 yields a value only when a row with this id exists, so a non-null scalar is
        /// read as true and an empty result as false.
        /// </summary>
        public bool IsExistingProjectGroup(string projectGroupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { projectGroupId, transaction });

            IDataHelper dh = DataHelper.GetDataHelperObject();

            string sql1 = "SELECT 1 FROM project_group WHERE id = " + DataHelper.GetParameterName("projectGroupId");

            var result = dh.ExecuteScalar(transaction, System.Data.CommandType.Text, sql1,
                                          DataHelper.GetParameter("projectGroupId", projectGroupId));

            var ret = result != null;
            Log.TraceExit(ret);
            return ret;
        }
        /// <summary>
        /// Inserts the group row; SaveProjectGroup calls it when the probe finds no row, but it can
        /// also be called on its own and makes no check itself.
        /// </summary>
        public void InsertProjectGroup(string projectGroupId, string projectGroupName, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { projectGroupId, projectGroupName, transaction });

            IDataHelper dh = DataHelper.GetDataHelperObject();

            string sql1 = "INSERT INTO project_group (id, name) " +
                "VALUES (" + DataHelper.GetParameterName("projectGroupId1") + ", " + DataHelper.GetParameterName("projectGroupName1") + ")";

            //Execute
            dh.ExecuteNonQuery(transaction, System.Data.CommandType.Text, sql1,
                               DataHelper.GetParameter("projectGroupId1", projectGroupId),
                               DataHelper.GetParameter("projectGroupName1", projectGroupName));

            Log.TraceExit();
        }

        /// <summary>
        /// Renames the group with this id; if no row has the id, the statement changes nothing and
        /// no error is raised here.
        /// </summary>
        public void UpdateProjectGroup(string projectGroupId, string projectGroupName, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { projectGroupId, projectGroupName, transaction });

            IDataHelper dh = DataHelper.GetDataHelperObject();

            string sql1 = "UPDATE project_group SET name = " + DataHelper.GetParameterName("projectGroupName") + " WHERE id = " + DataHelper.GetParameterName("projectGroupId1");

            //Execute
            dh.ExecuteNonQuery(transaction, System.Data.CommandType.Text, sql1,
                               DataHelper.GetParameter("projectGroupName", projectGroupName),
                               DataHelper.GetParameter("projectGroupId1", projectGroupId));

            Log.TraceExit();
        }
        /// <summary>
        /// Loads every row of projects_dependencies, unfiltered and in whatever order the database
        /// returns, into cargo objects.
        /// </summary>
        public List<ProjectDependencyCargo> ListProjectDependencies(ITransactionHelper t)
        {
            Log.TraceEntry(new object[] { t });

            IDataHelper dh = DataHelper.GetDataHelperObject();
            System.Data.IDataReader rdr = null;
            var ret = new List<ProjectDependencyCargo>();

            const string sql1 = "SELECT dependency_type, project_id, dependent_id FROM projects_dependencies";

            try
            {
                // A null t picks the overload that runs outside any transaction; otherwise the
                // query runs in the caller's transaction and sees its uncommitted changes.
                rdr = t == null ?
                    dh.ExecuteReader(System.Data.CommandType.Text, sql1
                        ) :
                    dh.ExecuteReader(t,System.Data.CommandType.Text, sql1
                        );

                // The typed reader wraps the same rdr, so its properties give the current row and
                // are read only after Read has returned true.
                var cargoReader = new ProjectDependencyReader(rdr);
                // An empty table ends the loop at once and returns an empty list, never null.
                while (rdr.Read())
                {
                    ret.Add(new ProjectDependencyCargo(
                        cargoReader.DependencyType,
                        cargoReader.ProjectId,
                        cargoReader.DependentId));
                }
            }
            catch (System.Data.Common.DbException e)
            {
                // Only DbException is wrapped, into CouldNotFetchDataException with the original
                // as inner exception; other exceptions pass through unchanged, and the finally
                // block still closes the reader.
                Log.TraceCatch(e);
                throw new CouldNotFetchDataException("Could not list project dependencies.", e);
            }
            finally
            {
                // rdr is still null when ExecuteReader itself threw, so this check keeps a
                // NullReferenceException from replacing the original error.
                if (rdr != null)
                {
                    rdr.Close();
                }
            }
           
            Log.TraceExit(ret);
            return ret;
        }
        /// <summary>
        /// Builds a lookup from category_id to its properties over the whole table. Dictionary.Add
        /// throws ArgumentException on a repeated category_id; that is not a DbException, so it
        /// escapes unwrapped after the finally block has closed the reader.
        /// </summary>
        public Dictionary<string, ProjectCategoryPropertiesCargo> MapProjectCategoryIdToProjectCategoryProperties(ITransactionHelper t)
        {
            Log.TraceEntry(new object[] { t });

            IDataHelper dh = DataHelper.GetDataHelperObject();
            System.Data.IDataReader rdr = null;
            var ret = new Dictionary<string, ProjectCategoryPropertiesCargo>();

            const string sql1 = "SELECT * FROM project_category_properties";

            try
            {
                rdr = t == null ?
                    dh.ExecuteReader(System.Data.CommandType.Text, sql1) :
                    dh.ExecuteReader(t,System.Data.CommandType.Text, sql1);

                var cargoReader = new ProjectCategoryPropertiesReader(rdr);
                while (rdr.Read())
                {
                    // CategoryId is read once for the key and once for the cargo, both from the
                    // same current row.
                    ret.Add(
                        cargoReader.CategoryId,
                        new ProjectCategoryPropertiesCargo(
                            cargoReader.CategoryId,
                            cargoReader.UseInCalculation,
                            cargoReader.DescriptionRequired));
                }
            }
            catch (System.Data.Common.DbException e)
            {
                Log.TraceCatch(e);
                throw new CouldNotFetchDataException("Could not get project category properties.", e);
            }
            finally
            {
                if (rdr != null)
                {
                    rdr.Close();
                }
            }
            
            Log.TraceExit(ret);
            return ret;
        }
        
        /// <summary>
        /// Returns the allocations of one position whose date lies in the closed range fromDate to
        /// toDate. BETWEEN includes both ends, so a range from the 1st to the 7th of a month
        /// returns rows dated on the 1st and on the 7th as well.
        /// </summary>
        public List<ProjectAllocationCargo> ListProjectAllocationsForPeriod(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper t)
        {
            Log.TraceEntry(new object[] { positionId, fromDate, toDate, t });

            IDataHelper dh = DataHelper.GetDataHelperObject();
            System.Data.IDataReader rdr = null;
            var ret = new List<ProjectAllocationCargo>();

            string sql1 = @"
            SELECT id, cluster_id, row_id, position_id, ""date"", job_id, allocated_hours, description, ""status"", status_description
            FROM ep_project_allocation WHERE position_id=" + DataHelper.GetParameterName("positionId") + " AND \"date\" BETWEEN " + DataHelper.GetParameterName("fromDate") + " AND " + DataHelper.GetParameterName("toDate");

            try
            {
                // The same array goes to whichever overload runs, so the three names line up with
                // the placeholders in sql1 on both paths.
                var parameters = new System.Data.IDataParameter[]
                {
                    DataHelper.GetParameter("positionId", positionId),
                    DataHelper.GetParameter("fromDate", fromDate),
                    DataHelper.GetParameter("toDate", toDate)
                };

                rdr = t == null ?
                    dh.ExecuteReader(System.Data.CommandType.Text, sql1, parameters) :
                    dh.ExecuteReader(t,System.Data.CommandType.Text, sql1, parameters);

                var cargoReader = new ProjectAllocationReader(rdr);
                while (rdr.Read())
                {
                    ret.Add(
                        new ProjectAllocationCargo(
                            cargoReader.Id,
                            cargoReader.RowId,
                            cargoReader.PositionId,
                            cargoReader.Date,
                            cargoReader.JobId,
                            cargoReader.AllocatedHours,
                            cargoReader.Description,
                            cargoReader.Status,
                            cargoReader.StatusDescription));
                }
            }
            catch (System.Data.Common.DbException e)
            {
                Log.TraceCatch(e);
                // The message carries the position and both dates so the failing request can be
                // identified from the exception alone.
                throw new CouldNotFetchDataException(
                    $"Could not get project allocations for {positionId} from {fromDate} to {toDate}.", e);
            }
            finally
            {
                if (rdr != null)
                {
                    rdr.Close();
                }
            }

            Log.TraceExit(ret);
            return ret;
        }

        /// <summary>
        /// Deletes the allocations of one position in the closed date range that have exactly the
        /// given status; rows in any other status remain. The enum is cast to byte before binding,
        /// so it is compared as its numeric value. With a null transaction the delete runs on its
        /// own.
        /// </summary>
        public void DeleteProjectAllocationsForPeriod(ProjectAllocationStatus status, long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { status, positionId, fromDate, toDate, transaction });
            IDataHelper dh = DataHelper.GetDataHelperObject();

            var queryParams = new System.Data.IDataParameter[]
            {
                DataHelper.GetParameter("status", (byte)status),
                DataHelper.GetParameter("positionId", positionId),
                DataHelper.GetParameter("fromDate", fromDate),
                DataHelper.GetParameter("toDate", toDate)
            };

            var query = @"DELETE FROM ep_project_allocation WHERE ""status""=" + DataHelper.GetParameterName("status") + @" AND position_id=" + DataHelper.GetParameterName("positionId") +
            @" AND ""date"" BETWEEN " + DataHelper.GetParameterName("fromDate") + " AND " + DataHelper.GetParameterName("toDate");

            try
            {
                if (transaction == null)
                {
                    dh.ExecuteNonQuery(System.Data.CommandType.Text, query, queryParams);
                }
                else
                {
                    dh.ExecuteNonQuery(transaction, System.Data.CommandType.Text, query, queryParams);
                }
            }
            catch (System.Data.Common.DbException e)
            {
                Log.TraceCatch(e);
                throw new CouldNotDeleteDataException(
                    $"Could not delete unapproved project allocations for {positionId} from {fromDate} to {toDate}.", e);
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Inserts one allocation row whose id comes from the cargo, as the id column is listed and
        /// bound explicitly. Description and StatusDescription pass through
        /// DataHelper.EmptyString2Null; every other field is bound as it is. A DbException becomes
        /// CouldNotSaveDataException naming the position and date.
        /// </summary>
        public void CreateProjectAllocation(ProjectAllocationCargo allocation, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { allocation, transaction });

            var query = @"
            INSERT INTO ep_project_allocation (id, position_id, ""date"", job_id, allocated_hours, description, ""status"", status_description, row_id)
            VALUES (" + DataHelper.GetParameterName("Id") + ", " + DataHelper.GetParameterName("PositionId") + ", " + DataHelper.GetParameterName("Date") + ", " + DataHelper.GetParameterName("JobId") + ", " + DataHelper.GetParameterName("AllocatedHours") + ", " + DataHelper.GetParameterName("Description") + ", " + DataHelper.GetParameterName("Status") + ", " + DataHelper.GetParameterName("StatusDescription") + ", " + DataHelper.GetParameterName("RowId") + ")";
            try
            {
                // The helper is obtained inside the try, but only DbException is caught, so any
                // other failure here propagates unchanged.
                var dh = DataHelper.GetDataHelperObject();
                var parameters = new System.Data.IDataParameter[]
                {
                    DataHelper.GetParameter("Id", allocation.Id),
                    DataHelper.GetParameter("PositionId", allocation.PositionId),
                    DataHelper.GetParameter("Date", allocation.Date),
                    DataHelper.GetParameter("JobId", allocation.JobId),
                    DataHelper.GetParameter("AllocatedHours", allocation.AllocatedHours),
                    DataHelper.GetParameter("Description", DataHelper.EmptyString2Null(allocation.Description)),
                    DataHelper.GetParameter("Status", allocation.Status),
                    DataHelper.GetParameter("StatusDescription", DataHelper.EmptyString2Null(allocation.StatusDescription)),
                    DataHelper.GetParameter("RowId", allocation.RowId)
                };

                if (transaction == null)
                {
                    dh.ExecuteNonQuery(System.Data.CommandType.Text, query, parameters);
                }
                else
                {
                    dh.ExecuteNonQuery(transaction, System.Data.CommandType.Text, query, parameters);
                }
            }
            catch (System.Data.Common.DbException e)
            {
                Log.TraceCatch(e);
                throw new CouldNotSaveDataException(
                    $"Could not insert project allocation for {allocation.PositionId} on {allocation.Date}.", e);
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Returns (day date, day JSON) pairs from the allocation log for one position. Rows with
        /// day_status 2 are skipped. A log row is kept only when the position has an
        /// employee_position row with no end date or an end date today or later. Each qualifying
        /// employee_position row joins separately, so two such rows for the position return each
        /// log row twice.
        /// </summary>
        public List<Tuple<DateTime, string>> ListNonManagerApprovedProjectAllocationsLogsForPosition(long positionId, ITransactionHelper t)
        {
            Log.TraceEntry(new object[] { positionId, t });

            IDataHelper dh = DataHelper.GetDataHelperObject();
            System.Data.IDataReader rdr = null;
            var ret = new List<Tuple<DateTime,string>>();

            string sql1 = @"
        SELECT epal1.proj_alloc_day_date, proj_alloc_day_json FROM ep_project_allocation_log epal1
        JOIN employee_position ep ON ep.position_id = epal1.position_id AND (ep.position_end_date IS NULL or ep.position_end_date >= " +
            DataHelper.GetParameterName("Today") + @")
        WHERE epal1.position_id = " + DataHelper.GetParameterName("positionId") + " AND epal1.day_status != 2";

            try
            {
                // DateTime.Today is the local date at midnight, taken once per call, so a position
                // whose end date is today still qualifies.
                var parameters = new System.Data.IDataParameter[]
                {
                    DataHelper.GetParameter("Today", DateTime.Today),
                    DataHelper.GetParameter("positionId", positionId)
                };

                rdr = t == null ?
                    dh.ExecuteReader(System.Data.CommandType.Text, sql1, parameters) :
                    dh.ExecuteReader(t,System.Data.CommandType.Text, sql1, parameters);

                var cargoReader = new ProjectAllocationLogForWeekReader(rdr);
                while (rdr.Read())
                {
                    ret.Add(
                        new Tuple<DateTime,string>(
                            cargoReader.ProjectAllocationDayDate,
                            cargoReader.ProjectAllocationDayJson));
                }
            }
            catch (System.Data.Common.DbException e)
            {
                Log.TraceCatch(e);
                throw new CouldNotFetchDataException(
                    $"Could not get project allocation logs for {positionId}", e);
            }
            finally
            {
                if (rdr != null)
                {
                    rdr.Close();
                }
            }
            
            Log.TraceExit(ret);
            return ret;
        }

        /// <summary>
        /// Loads every log row of the position, with no filter on day_status, date or employment,
        /// unlike ListNonManagerApprovedProjectAllocationsLogsForPosition.
        /// </summary>
        public List<ProjectAllocationLogCargo> ListAllProjectAllocationsLogs(long positionId, ITransactionHelper t)
        {
            Log.TraceEntry(new object[] { positionId, t });

            IDataHelper dh = DataHelper.GetDataHelperObject();
            System.Data.IDataReader rdr = null;
            var ret = new List<ProjectAllocationLogCargo>();

            string sql1 = @"SELECT * FROM ep_project_allocation_log WHERE position_id=" +
                DataHelper.GetParameterName("positionId");

            try
            {
                var parameters = new System.Data.IDataParameter[]
                {
                    DataHelper.GetParameter("positionId", positionId)
                };

                rdr = t == null ?
                    dh.ExecuteReader(System.Data.CommandType.Text, sql1, parameters) :
                    dh.ExecuteReader(t,System.Data.CommandType.Text, sql1, parameters);

                var cargoReader = new ProjectAllocationLogReader(rdr);
                while (rdr.Read())
                {
                    ret.Add(
                        new ProjectAllocationLogCargo(
                            cargoReader.Id,
                            cargoReader.LogCreatedDate,
                            cargoReader.PositionId,
                            cargoReader.ProjectAllocationDayDate,
                            cargoReader.DayStatus,
                            cargoReader.ProjectAllocationDayJson));
                }
            }
            catch (System.Data.Common.DbException e)
            {
                Log.TraceCatch(e);
                throw new CouldNotFetchDataException(
                    $"Could not get project allocation logs for {positionId}", e);
            }
            finally
            {
                if (rdr != null)
                {
                    rdr.Close();
                }
            }
            
            Log.TraceExit(ret);
            return ret;
        }

        /// <summary>
        /// Appends one log row. The id column is not listed, so it takes whatever value the table
        /// supplies. DayStatus is cast to byte before binding, and the JSON text is bound without
        /// the empty-to-null conversion used for allocation descriptions.
        /// </summary>
        public void CreateProjectAllocationLog(ProjectAllocationLogCargo allocationLog, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { allocationLog, transaction });
            var query = @"INSERT INTO ep_project_allocation_log (log_created_date, position_id, proj_alloc_day_date, day_status, proj_alloc_day_json) VALUES (" + DataHelper.GetParameterName("LogCreatedDate") + ", " + DataHelper.GetParameterName("PositionId") + ", " + DataHelper.GetParameterName("ProjectAllocationDayDate") + ", " + DataHelper.GetParameterName("DayStatus") + ", " + DataHelper.GetParameterName("ProjectAllocationDayJson") + ")";
            try
            {
                var dh = DataHelper.GetDataHelperObject();
                var parameters = new System.Data.IDataParameter[]
                {
                    DataHelper.GetParameter("LogCreatedDate", allocationLog.LogCreatedDate),
                    DataHelper.GetParameter("PositionId", allocationLog.PositionId),
                    DataHelper.GetParameter("ProjectAllocationDayDate", allocationLog.ProjectAllocationDayDate),
                    DataHelper.GetParameter("DayStatus", (byte)allocationLog.DayStatus),
                    DataHelper.GetParameter("ProjectAllocationDayJson", allocationLog.ProjectAllocationDayJson)
                };

                if (transaction == null)
                {
                    dh.ExecuteNonQuery(System.Data.CommandType.Text, query, parameters);
                }
                else
                {
                    dh.ExecuteNonQuery(transaction, System.Data.CommandType.Text, query, parameters);
                }
            }
            catch (System.Data.Common.DbException e)
            {
                Log.TraceCatch(e);
                throw new CouldNotSaveDataException(
                    $"Could not insert project allocation log for {allocationLog.PositionId} on {allocationLog.ProjectAllocationDayDate}.", e);
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Sets day_status to 1 on the position's log rows whose proj_alloc_day_date is one of
        /// handledDates. Unlike most methods here, any exception, not only DbException, is wrapped,
        /// and the transaction is passed straight through with no null branch.
        /// </summary>
        public void HandleProjectAllocationLogStatuses(long positionId, List<DateTime> handledDates, ITransactionHelper t)
        {
            Log.TraceEntry(new object[] { positionId, handledDates, t });

            var dh = DataHelper.GetDataHelperObject();

            // SQLHelper.ExpandInClause builds the date condition from handledDates; its text fills
            // the {0} slot in the statement below.
            var datesNotInSql = SQLHelper.ExpandInClause("proj_alloc_day_date in ({0})", handledDates);
            // GetParameterName is concatenated before string.Format runs, so its text becomes part
            // of the format string, and {0} is the only slot that gets filled.
            var sql = string.Format("UPDATE ep_project_allocation_log set day_status = 1 where position_id = " + DataHelper.GetParameterName("positionId") + " and ({0})", datesNotInSql);

            try
            {
                dh.ExecuteNonQuery(
                    t,
                    System.Data.CommandType.Text,
                    sql, DataHelper.GetParameter("positionId", positionId));
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error while updating project allocation log statuses: ", e);
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Writes status and status description for each allocation of the day, one UPDATE per
        /// allocation in list order, all on the same transaction. An empty list issues no
        /// statement; if one update throws, the remaining ones are skipped and the earlier ones
        /// stay pending in the transaction for the caller to commit or roll back.
        /// </summary>
        public void SetProjectAllocationDayApproval(ProjectAllocationDayCargo projectAllocationDay, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { projectAllocationDay, transaction });

            foreach (var allocation in projectAllocationDay.ProjectAllocations)
            {
                UpdateProjectAllocationApproval(allocation, transaction);
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Changes only status and status_description of the row with this id; an id with no row
        /// updates nothing and raises no error here.
        /// </summary>
        private void UpdateProjectAllocationApproval(ProjectAllocationCargo allocation, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { allocation, transaction });

            var dh = DataHelper.GetDataHelperObject();
            var parameters = new System.Data.IDataParameter[]
            {
                DataHelper.GetParameter("Status", allocation.Status),
                DataHelper.GetParameter("StatusDescription", allocation.StatusDescription),
                DataHelper.GetParameter("Id", allocation.Id)
            };

            var sql = @"UPDATE ep_project_allocation SET ""status"" = " + DataHelper.GetParameterName("Status") + ", status_description = " + DataHelper.GetParameterName("StatusDescription") + " WHERE id = " + DataHelper.GetParameterName("Id");

            dh.ExecuteNonQuery(transaction, System.Data.CommandType.Text, sql, parameters);

            Log.TraceExit();
        }

        /// <summary>
        /// Moves the allocations of one position in the closed date range from status src to dest;
        /// rows in any other status are untouched. Example: rows at src become dest while rows
        /// already at dest stay as they are, so a second identical call changes nothing.
        /// </summary>
        public void UpdateProjectAllocationApprovalsForPeriod(ProjectAllocationStatus src, ProjectAllocationStatus dest, long positionId, DateTime from, DateTime to, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { src, dest, positionId, from, to, transaction });

            var dh = DataHelper.GetDataHelperObject();
            // Here both enums are bound directly, without the byte cast used in
            // DeleteProjectAllocationsForPeriod.
            var parameters = new System.Data.IDataParameter[]
            {
                DataHelper.GetParameter("dest", dest),
                DataHelper.GetParameter("src", src),
                DataHelper.GetParameter("positionId", positionId),
                DataHelper.GetParameter("from", from),
                DataHelper.GetParameter("to", to)
            };

            var sql = @"UPDATE ep_project_allocation SET ""status"" = " + DataHelper.GetParameterName("dest") + " WHERE \"status\" = " + DataHelper.GetParameterName("src") + " AND position_id = " + DataHelper.GetParameterName("positionId") + " AND \"date\" BETWEEN " + DataHelper.GetParameterName("from") + " AND " + DataHelper.GetParameterName("to");

            dh.ExecuteNonQuery(transaction, System.Data.CommandType.Text, sql, parameters);

            Log.TraceExit();
        }

        /// <summary>
        /// Removes the properties rows of one project; together with InsertProjectProperties in one
        /// transaction it replaces them.
        /// </summary>
        public void DeleteProjectProperties(string projectId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { projectId, transaction });

            IDataHelper dh = DataHelper.GetDataHelperObject();

            string sql1 = "DELETE FROM project_properties WHERE project_id = " + DataHelper.GetParameterName("projectId");

            //Execute
            dh.ExecuteNonQuery(transaction, System.Data.CommandType.Text, sql1,
                               DataHelper.GetParameter("projectId", projectId));

            Log.TraceExit();
        }

        /// <summary>
        /// Inserts a project's activity_required flag without checking for an existing row.
        /// Replacing the flag means calling DeleteProjectProperties first in the same transaction;
        /// otherwise the insert meets any row already there.
        /// </summary>
        public void InsertProjectProperties(string projectId, bool activityRequired, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { projectId, activityRequired, transaction });

            IDataHelper dh = DataHelper.GetDataHelperObject();

            string sql1 = "INSERT INTO project_properties (project_id, activity_required) " +
                "VALUES (" + DataHelper.GetParameterName("projectId") + ", " + DataHelper.GetParameterName("activityRequired") + ")";

            //Execute
            dh.ExecuteNonQuery(transaction, System.Data.CommandType.Text, sql1,
                               DataHelper.GetParameter("projectId", projectId),
                               DataHelper.GetParameter("activityRequired", activityRequired));

            Log.TraceExit();
        }

        /// <summary>
        /// Lists the projects an employee reaches through project groups. The subquery gathers
        /// project ids from every group the employee belongs to, and the outer query joins pfelt1
        /// to project_properties. Because IN only tests membership, a project in two of the
        /// employee's groups appears once. The inner join drops any project without a
        /// project_properties row.
        /// </summary>
        public List<ProjectCargo> ListProjectsForEmployee(int employeeId, ITransactionHelper t)
        {
            Log.TraceEntry(new object[] { employeeId, t });

            IDataHelper dh = DataHelper.GetDataHelperObject();
            System.Data.IDataReader rdr = null;
            var ret = new List<ProjectCargo>();

            // The pfelt1 columns are aliased to id, name and enabled so ProjectReader can read
            // them alongside activity_required.
            string sql1 = @"
            SELECT p.pfelt1_nr AS id, p.pfelt1_navn AS name, pp.activity_required, p.aktivt AS enabled
            FROM pfelt1 p
            JOIN project_properties pp ON p.pfelt1_nr = pp.project_id
            WHERE pfelt1_nr IN (
	            SELECT project_id FROM project_groups_projects pgp
	            JOIN employees_project_groups epg ON epg.project_group_id=pgp.project_group_id
	            WHERE employee_id = " + DataHelper.GetParameterName("employeeId") + @"
            )";

            try
            {
                var parameters = new System.Data.IDataParameter[]
                {
                    DataHelper.GetParameter("employeeId", employeeId)
                };

                rdr = t == null ?
                    dh.ExecuteReader(System.Data.CommandType.Text, sql1, parameters) :
                    dh.ExecuteReader(t,System.Data.CommandType.Text, sql1, parameters);

                var cargoReader = new ProjectReader(rdr);
                while (rdr.Read())
                {
                    ret.Add(new ProjectCargo()
                    {
                        Id = cargoReader.Id,
                        Name = cargoReader.Name,
                        ActivityRequired = cargoReader.ActivityRequired,
                        Enabled = cargoReader.Enabled
                    });
                }
            }
            catch (System.Data.Common.DbException e)
            {
                Log.TraceCatch(e);
                throw new CouldNotFetchDataException(
                    $"Could not list projects for employee {employeeId}.", e);
            }
            finally
            {
                if (rdr != null)
                {
                    rdr.Close();
                }
            }
            
            Log.TraceExit(ret);
            return ret;
        }

        /// <summary>
        /// Builds a project_id to properties lookup over the whole table. There is no
        /// null-transaction branch and no catch, so a DbException, or the ArgumentException that
        /// Add throws on a repeated project_id, propagates unwrapped; the using block disposes the
        /// reader either way.
        /// </summary>
        public Dictionary<string, ProjectPropertiesCargo> MapProjectIdToProjectProperties(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction });

            var dh = DataHelper.GetDataHelperObject();
            var ret = new Dictionary<string, ProjectPropertiesCargo>();
            const string sql1 = "SELECT * FROM project_properties";

            using (var rdr =
                dh.ExecuteReader(
                    transaction,
                    System.Data.CommandType.Text,
                    sql1))
            {
                var cargoReader = new ProjectPropertiesReader(rdr);
                while (rdr.Read())
                {
                    ret.Add(
                        cargoReader.ProjectId,
                        new ProjectPropertiesCargo(
                            cargoReader.ProjectId,
                            cargoReader.ActivityRequired));
                }
            }
            
            Log.TraceExit(ret);
            return ret;
        }

        /// <summary>
        /// With no matching row, Read returns false and null is returned.
        /// </summary>
        public ProjectPropertiesCargo GetProjectProperties(string projectId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction });

            var dh = DataHelper.GetDataHelperObject();
            ProjectPropertiesCargo ret;
            string sql1 = "SELECT * FROM project_properties WHERE project_id = " +
                DataHelper.GetParameterName("projectId");
            using (var rdr =
                dh.ExecuteReader(
                    transaction,
                    System.Data.CommandType.Text,
                    sql1,
                    DataHelper.GetParameter("projectId", projectId)))
            {
                var cargoReader = new ProjectPropertiesReader(rdr);
                // Only the first row is used; any further rows with the same project_id are
                // ignored.
                ret = !rdr.Read() ? null : new ProjectPropertiesCargo(
                    cargoReader.ProjectId,
                    cargoReader.ActivityRequired);
            }
            
            Log.TraceExit(ret);
            return ret;
        }
    }
}
