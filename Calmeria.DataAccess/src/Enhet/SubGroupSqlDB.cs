/*
 * Maintains sub-groups, which are rows of frigruppe_utvalg identified by frigruppe_id together
 * with frigruppe_utvalg_nr, and the assignment of positions to them in ansatt_frigruppe_utvalg. It
 * also removes related rows from shift_shift_competence. SubGroupReader maps the three sub-group
 * columns of the current result row to typed properties, and ListSubGroups pairs it with a reader
 * to build SubGroupCargo objects. Most methods bind values as named parameters, run the statement
 * in the caller's transaction when one is passed, and turn database errors into
 * CouldNotFetchDataException or CouldNotDeleteDataException. Deleting a sub-group, its assignments
 * and its references are separate calls, so the caller chooses their order and whether they share
 * a transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Calmeria.Cargo.Enhet;
using Calmeria.DataAccess.Felles;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;

namespace Calmeria.DataAccess.Enhet
{
    /// <summary>
    /// Exposes the current row of the wrapped reader through typed properties. The values mean
    /// something only after Read has returned true on that same reader.
    /// </summary>
    public class SubGroupReader : DataReaderWrapper
    {
        /// <summary>
        /// Member names match the selected column names, and each property uses its member's
        /// ordinal to index indexArray.
        /// </summary>
        private enum SubGroupReaderEnum
        {
            frigruppe_id,
            frigruppe_utvalg_nr,
            frigruppe_utvalg_navn
        } ;

        public SubGroupReader(IDataReader reader) : base(reader, typeof(SubGroupReaderEnum))
        {
        }

        public int FrigruppeId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int) SubGroupReaderEnum.frigruppe_id]]); }
        }

        public int FrigruppeUtvalgNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int) SubGroupReaderEnum.frigruppe_utvalg_nr]]); }
        }

        public string FrigruppeUtvalgNavn
        {
            get
            {
                return
                    DataHelper.Null2EmptyString(dataReader[indexArray[(int) SubGroupReaderEnum.frigruppe_utvalg_navn]]);
            }
        }
    }

    public class SubGroupSqlDB : AbstractDataAccess
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(SubGroupSqlDB));

        public SubGroupSqlDB()
        {
            Log.TraceEntry();
            Log.TraceExit();
        }

        /// <summary>
        /// A null frigruppeId returns the sub-groups of every group, while a value limits the list
        /// to that group. No ORDER BY is given, so rows come back in whatever order the database
        /// returns them, and any failure is wrapped in CouldNotFetchDataException.
        /// </summary>
        public List<SubGroupCargo> ListSubGroups(int? frigruppeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(frigruppeId, transaction);
            var returnValue = new List<SubGroupCargo>();
            IDataReader reader = null;
            var dh = DataHelper.GetDataHelperObject();

            const string sql = "SELECT frigruppe_id, frigruppe_utvalg_nr, frigruppe_utvalg_navn FROM frigruppe_utvalg";

            try
            {
                // Stays empty when there is no filter, so in that case an empty parameter array is
                // passed.
                List<IDataParameter> dbParameters = new List<IDataParameter>();
                var dbSql = sql;
                
                if (frigruppeId != null)
                {
                    dbSql = dbSql + " WHERE frigruppe_id=" + DataHelper.GetParameterName("frigruppeId");
                    dbParameters.Add(DataHelper.GetParameter("frigruppeId", frigruppeId));
                }

                reader = transaction == null
                             ? dh.ExecuteReader(CommandType.Text, dbSql, dbParameters.ToArray())
                             : dh.ExecuteReader(transaction, CommandType.Text, dbSql, dbParameters.ToArray());

                // Created once; after each Read its properties return the values of the row the
                // reader is positioned on.
                var subGroupReader = new SubGroupReader(reader);
                while (reader.Read())
                {
                    returnValue.Add(new SubGroupCargo(subGroupReader.FrigruppeId, subGroupReader.FrigruppeUtvalgNr, subGroupReader.FrigruppeUtvalgNavn));
                }
            }
            catch (Exception ex)
            {
                throw new CouldNotFetchDataException("Feil oppsto under henting av gruppering utvalg list", ex);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            Log.TraceExit(returnValue);
            return returnValue;
        }

        /// <summary>
        /// Inserts one sub-group using the group id and sub-group number supplied by the caller,
        /// with the name passed through EmptyString2Null. The affected-row count is only traced,
        /// not returned.
        /// </summary>
        public void NewSubGroup(SubGroupCargo subGroupCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(subGroupCargo, transaction);
            var sql = "INSERT INTO frigruppe_utvalg (frigruppe_id, frigruppe_utvalg_nr, frigruppe_utvalg_navn) VALUES (" +
                      DataHelper.GetParameterName("FriGruppeId") + "," +
                      DataHelper.GetParameterName("FriGruppeUtvalgNr") + "," +
                      DataHelper.GetParameterName("FriGruppeUtvalgNavn") + ")";
            var dh = DataHelper.GetDataHelperObject();
            
            int rowsUpdated;
            try
            {
                var dbParameters = new[]
                {
                    DataHelper.GetParameter("FriGruppeId", subGroupCargo.FriGruppeId),
                    DataHelper.GetParameter("FriGruppeUtvalgNr", subGroupCargo.FriGruppeUtvalgNr),
                    DataHelper.GetParameter("FriGruppeUtvalgNavn", DataHelper.EmptyString2Null(subGroupCargo.FriGruppeUtvalgNavn)),
                };

                rowsUpdated = transaction == null
                                  ? dh.ExecuteNonQuery(CommandType.Text, sql, dbParameters)
                                  : dh.ExecuteNonQuery(transaction, CommandType.Text, sql, dbParameters);
            }
            catch (DbException ex)
            {
                // A DbException is reported by its message alone, without attaching the original
                // exception. This catch must stay before the general one, because C# rejects a
                // catch clause that follows a more general one.
                throw new CouldNotFetchDataException("Insert new sub group Failed " + ex.Message);
            }
            catch (Exception ex)
            {
                // Any other exception is wrapped with the original kept as the inner exception.
                throw new CouldNotFetchDataException("Error while inserting new sub group: ", ex);
            }

            Log.TraceExit(rowsUpdated);
        }

        /// <summary>
        /// Renames the sub-group that matches both the group id and the sub-group number. If no row
        /// matches, rowsUpdated is 0 and is only traced, so the call still completes normally.
        /// </summary>
        public void UpdateSubGroupName(int groupId, int subGroupId, string subGroupName, ITransactionHelper transaction)
        {
            Log.TraceEntry(groupId, subGroupId, subGroupName, transaction);
            var sql = "UPDATE frigruppe_utvalg SET frigruppe_utvalg_navn = " +
                      DataHelper.GetParameterName("subGroupName") +
                      " WHERE frigruppe_id = " + DataHelper.GetParameterName("groupId") +
                      " AND frigruppe_utvalg_nr = " + DataHelper.GetParameterName("subGroupId");
            var dh = DataHelper.GetDataHelperObject();
            int rowsUpdated;
            try
            {
                var dbParameters = new[]
                {
                    DataHelper.GetParameter("subGroupName", DataHelper.EmptyString2Null(subGroupName)),
                    DataHelper.GetParameter("groupId", groupId),
                    DataHelper.GetParameter("subGroupId", subGroupId)
                };

                rowsUpdated = transaction == null
                                  ? dh.ExecuteNonQuery(CommandType.Text, sql, dbParameters)
                                  : dh.ExecuteNonQuery(transaction, CommandType.Text, sql, dbParameters);
            }
            catch (DbException ex)
            {
                throw new CouldNotFetchDataException("Updating existing subgroups name failed " + ex.Message);
            }
            catch (Exception ex)
            {
                throw new CouldNotFetchDataException("Error while updating existing subgroups name: ", ex);
            }

            Log.TraceExit(rowsUpdated);
        }

        /// <summary>
        /// With a null subGroupIds, every sub-group of the group is deleted; with a value, only
        /// that sub-group number is deleted. Returns the number of rows deleted, for example 4 for
        /// a group with four sub-groups and a null subGroupIds.
        /// </summary>
        public int DeleteSubGroups(int groupId, int? subGroupIds, ITransactionHelper transaction)
        {
            Log.TraceEntry(groupId, subGroupIds, transaction);

            var dh = DataHelper.GetDataHelperObject();

            IDataReader reader = null;

            string sql = @"DELETE FROM frigruppe_utvalg WHERE frigruppe_id=" + DataHelper.GetParameterName("groupId");

            try
            {
                var sqlString = sql;
                IDataParameter[] dbParameters = { DataHelper.GetParameter("groupId",groupId) } ;

                {
                    if (subGroupIds != null)
                    {
                        sqlString += " AND frigruppe_utvalg_nr =" + subGroupIds;
                    }
                }

                // The DELETE is run through ExecuteReader only so that RecordsAffected can be read
                // afterwards.
                reader = transaction == null
                             ? dh.ExecuteReader(CommandType.Text, sqlString, dbParameters)
                             : dh.ExecuteReader(transaction, CommandType.Text, sqlString, dbParameters);
            }
            catch (DbException ex)
            {
                Log.TraceCatch(ex);
                // A database error during the delete becomes CouldNotDeleteDataException, with the
                // fixed resource key set on the next line.
                var ce =  new CouldNotDeleteDataException("Unable to delete subgroup. This is probably because there are still positions in this subgroup.", ex);
                ce.ResourceName = "WinTidFM_Grouping_DeleteSubgroup_PositionsStillInSubgroup";
                throw ce;
            }
            finally
            {
                if (reader != null)
                 reader.Close();
            }
              // Read after the finally block has closed the reader, which relies on the reader
              // still reporting RecordsAffected after Close, as ADO.NET data readers do. A null
              // reader counts as 0.
              Log.TraceExit(reader == null ? (int?) null : reader.RecordsAffected);
            return reader == null ? 0 : reader.RecordsAffected;
        }

        /// <summary>
        /// Deletes the shift_shift_competence rows whose skill_set_id equals competenceId. When
        /// subCompetenceId has a value, only rows whose skill_id also matches are deleted. The
        /// affected count is only traced.
        /// </summary>
        public void DeleteSubGroupsReferences(int competenceId, int? subCompetenceId, ITransactionHelper transaction)
        {
            Log.TraceEntry(competenceId, subCompetenceId, transaction);

            var dh = DataHelper.GetDataHelperObject();

            IDataReader reader = null;

            string sql = @"DELETE FROM shift_shift_competence WHERE skill_set_id = " + DataHelper.GetParameterName("competenceId");

            try
            {
                var sqlString = sql;

                IDataParameter[] dbParameters = { DataHelper.GetParameter("competenceId", competenceId)};

                
                if (subCompetenceId != null)
                {
                    sqlString += " AND skill_id = " + DataHelper.GetParameterName("subCompetenceId");
                    // Rebuilt with both parameters because a second placeholder has just been
                    // added to the SQL.
                    dbParameters = new[] { DataHelper.GetParameter("competenceId", competenceId), DataHelper.GetParameter("subCompetenceId", subCompetenceId) };;
                }

                reader = transaction == null
                             ? dh.ExecuteReader(CommandType.Text, sqlString, dbParameters)
                             : dh.ExecuteReader(transaction, CommandType.Text, sqlString, dbParameters);
            }
            catch (DbException ex)
            {
                Log.TraceCatch(ex);
                var ce = new CouldNotDeleteDataException("Unable to delete subgroup references from shift_shift_competence.", ex);
                // Uses the same resource key as DeleteSubGroups.
                ce.ResourceName = "WinTidFM_Grouping_DeleteSubgroup_PositionsStillInSubgroup";
                throw ce;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            Log.TraceExit(reader == null ? (int?) null : reader.RecordsAffected);
        }

        /// <summary>
        /// Lists the ansatt_nr of every position assigned to the sub-group, matching on both its
        /// group id and its sub-group number. An empty list means the sub-group has no assignments.
        /// </summary>
        public List<long> ListPositionIdsBySubgroup(SubGroupCargo subgroup, ITransactionHelper transaction)
        {
            Log.TraceEntry(subgroup, transaction);
            var returnValue = new List<long>();
            IDataReader reader = null;
            var dh = DataHelper.GetDataHelperObject();
            // The columns are aliased to Id and an empty Navn to give each row the shape
            // LongIdReader reads, and each position number is taken from its Id.
            var sql = "SELECT ansatt_nr AS Id, '' AS Navn FROM ansatt_frigruppe_utvalg WHERE frigruppe_id=" +
                      DataHelper.GetParameterName("FriGruppeId") + " AND frigruppe_utvalg_nr=" +
                      DataHelper.GetParameterName("FriGruppeUtvalgNr");
            try
            {
                var dbParameters = new[] {
                    DataHelper.GetParameter("FriGruppeId", subgroup.FriGruppeId),
                    DataHelper.GetParameter("FriGruppeUtvalgNr", subgroup.FriGruppeUtvalgNr),
                };

                reader = transaction == null
                             ? dh.ExecuteReader(CommandType.Text, sql, dbParameters)
                             : dh.ExecuteReader(transaction, CommandType.Text, sql, dbParameters);

                var idReader = new LongIdReader(reader);
                while (reader.Read())
                {
                    returnValue.Add(idReader.Id);
                }
            }
            catch (Exception ex)
            {
                throw new CouldNotFetchDataException("Failed to list position ids for subgroup.", ex);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            Log.TraceExit(returnValue);
            return returnValue;
        }

        /// <summary>
        /// True when the position has an ansatt_frigruppe_utvalg row whose sub-group and group
        /// carry the given names. The match is on names, not ids, so any groups that share a name
        /// all qualify.
        /// </summary>
        public bool IsPositionMemberOfGroupAndSubGroup(long positionId, string groupName, string subgroupName, ITransactionHelper transaction)
        {
            Log.TraceEntry(groupName, subgroupName, transaction);

            var dh = DataHelper.GetDataHelperObject();
            IDataParameter[] dbParameters = { DataHelper.GetParameter("positionId", positionId), DataHelper.GetParameter("groupName", groupName), DataHelper.GetParameter("subgroupName", subgroupName) };
            var sql = "SELECT 1 " +
                      "FROM ansatt_frigruppe_utvalg afu " +
                      "JOIN frigruppe_utvalg fu ON afu.frigruppe_utvalg_nr = fu.frigruppe_utvalg_nr and afu.frigruppe_id = fu.frigruppe_id " +
                      "JOIN frigruppe f on fu.frigruppe_id = f.frigruppe_id " +
                      "WHERE afu.ansatt_nr = " + DataHelper.GetParameterName("positionId") + " " +
                      "and f.frigruppe_navn = " + DataHelper.GetParameterName("groupName") + " " +
                      "and fu.frigruppe_utvalg_navn = " + DataHelper.GetParameterName("subgroupName");

            bool returnValue;

            try
            {
                // The query yields 1 for each matching row. Convert.ToInt32 turns a null result
                // into 0, so if the helper returns null when nothing matches, the answer is false.
                returnValue = Convert.ToInt32(transaction == null
                    ? dh.ExecuteScalar(CommandType.Text, sql, dbParameters)
                    : dh.ExecuteScalar(transaction, CommandType.Text, sql, dbParameters)) != 0;
            }
            catch (Exception exception)
            {
                throw new CouldNotFetchDataException(string.Format("Failed to determine if position {0} was a member of group {1} and subgroup {2} ", positionId, groupName, subgroupName), exception);
            }

            Log.TraceExit(returnValue);
            return returnValue;
        }

        /// <summary>
        /// Adds one row linking a position to a sub-group. Whether a duplicate or an unknown group
        /// is accepted is left to the database, and any failure reaches the caller as
        /// CouldNotFetchDataException.
        /// </summary>
        public void SaveSubgroupAssignment(int groupId, int subgroupId, long positionId, ITransactionHelper transaction)
        {
            Log.TraceEntry(subgroupId, groupId, positionId, transaction);
            var dh = DataHelper.GetDataHelperObject();
            var sql =
                "INSERT INTO ansatt_frigruppe_utvalg (frigruppe_id, frigruppe_utvalg_nr, ansatt_nr) VALUES (" +
                DataHelper.GetParameterName("groupId") + ", " + DataHelper.GetParameterName("subgroupId") + ", " +
                DataHelper.GetParameterName("positionId") + ")";
            try
            {
                var dbParameters = new[]
                {
                    DataHelper.GetParameter("groupId", groupId), DataHelper.GetParameter("subgroupId", subgroupId),
                    DataHelper.GetParameter("positionId", positionId)
                };
                if (transaction != null)
                {
                    dh.ExecuteNonQuery(transaction, CommandType.Text, sql, dbParameters);
                }
                else
                {
                    dh.ExecuteNonQuery(CommandType.Text, sql, dbParameters);
                }
            }
            catch (Exception ex)
            {
                throw new CouldNotFetchDataException("Inserting subgroup assignment failed: ", ex);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Removes the assignments of every position in the group, or only those in one sub-group
        /// when subGroupId has a value. Only DbException is converted; any other exception passes
        /// through unchanged.
        /// </summary>
        public void DeleteSubgroupAssignments(int groupId, int? subGroupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(groupId, subGroupId, transaction);

            var dh = DataHelper.GetDataHelperObject();

            IDataReader reader = null;

            var sql = "DELETE FROM ansatt_frigruppe_utvalg WHERE frigruppe_id=" + DataHelper.GetParameterName("groupId");

            try
            {
                var sqlString = sql;

                IDataParameter[] dbParameters = { DataHelper.GetParameter("groupId", groupId) };

                if (subGroupId != null)
                {
                    sqlString += " AND frigruppe_utvalg_nr =" + DataHelper.GetParameterName("subGroupId");
                    // Rebuilt so that the newly added subGroupId placeholder has a matching
                    // parameter.
                    dbParameters = new[]
                    {DataHelper.GetParameter("groupId", groupId), DataHelper.GetParameter("subGroupId", subGroupId)};
                }

                reader = transaction == null
                             ? dh.ExecuteReader(CommandType.Text, sqlString, dbParameters)
                             : dh.ExecuteReader(transaction, CommandType.Text, sqlString, dbParameters);
            }
            catch (DbException ex)
            {
                Log.TraceCatch(ex);
                throw new CouldNotDeleteDataException("Unable to delete subgroup assignments.", ex);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Reports whether any position is still assigned within the group, limited to the listed
        /// sub-groups when subgroupIds is non-empty. A null or empty list checks the whole group.
        /// </summary>
        public bool CheckIfReferencesWouldChangeForSubGroup(int groupId, List<int> subgroupIds, ITransactionHelper transaction)
        
        {
            Log.TraceEntry(groupId, subgroupIds);

            var dh = DataHelper.GetDataHelperObject();

            IDataReader reader = null;

            // The count is aliased Id so that LongIdReader can read it from the single result row.
            const string sql = @"SELECT count(*) as Id FROM (";

            try
            {
                var sqlString = sql;
                IDataParameter[] dbParameters = { DataHelper.GetParameter("groupId", groupId)};

                sqlString += "SELECT frigruppe_id FROM ansatt_frigruppe_utvalg WHERE frigruppe_id =" +
                                             DataHelper.GetParameterName("groupId") ;

                if (subgroupIds!= null && subgroupIds.Count>0)
                {
                    // ExpandInClause fills the {0} slot from the list. For example, groupId 5 with
                    // [1, 2] counts the assignments in group 5 that belong to sub-groups 1 or 2.
                    sqlString += " AND " + SQLHelper.ExpandInClause("frigruppe_utvalg_nr IN({0})", subgroupIds);
                }

                // sluttparentes og alias til subselect
                sqlString += ") a";

                reader = transaction == null
                             ? dh.ExecuteReader(CommandType.Text, sqlString, dbParameters)
                             : dh.ExecuteReader(transaction, CommandType.Text, sqlString, dbParameters);



                var idReader = new LongIdReader(reader);
                // A COUNT(*) without GROUP BY always yields exactly one row, so the method returns
                // from inside the loop, and the finally block still closes the reader.
                while (reader.Read())
                {
                    Log.TraceExit();
                    return idReader.Id > 0;
               }
            }
            catch (DbException ex)
            {
                Log.TraceCatch(ex);
                // A failure in this read-only check is still reported as
                // CouldNotDeleteDataException.
                throw new CouldNotDeleteDataException("Unable to check for group reference changes in other tables.", ex);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            // Reached only if the reader returned no row at all.
            return false;
        }
    }
}
