using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.DataAccess.Enhet;
using Calmeria.Cargo.Enhet;
using SupportLibrary.Data;
using SupportLibrary.Logging;

namespace Calmeria.Service.Enhet
{
    /// <summary>
    /// Represents the Group service
    /// </summary>
    public class GroupService : AbstractService
    {
        /// <summary>
        /// Shared by every instance and created by the first constructor call; later instances
        /// reuse the same object.
        /// </summary>
        private static GroupSqlDB _groupSqlDb;

        private static SubGroupSqlDB _subGroupSqlDb;

        /// <summary>
        /// TraceLogger used by the Service
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(GroupService));

        /// <summary>
        /// Creates and instance of the Group Service
        /// </summary>
        public GroupService()
        {
            Log.TraceEntry();
            // Only the first construction creates the data access objects; later constructions
            // leave the existing ones in place.
            if (_groupSqlDb == null)
                _groupSqlDb = new GroupSqlDB();

            if (_subGroupSqlDb == null)
                _subGroupSqlDb = new SubGroupSqlDB();

            Log.TraceExit();
        }

        /// <summary>
        /// Lists groups. Always returns the empty group (friGruppeId = -1). 
        /// </summary>
        /// <param name="groupType">Which type of groups are listable</param>
        /// <returns>A list of GroupData containing all groups in the database</returns>
        public List<GroupCargo> ListGroups(GroupType groupType = GroupType.All)
        {
            return ListGroups(groupType, null);
        }

        /// <summary>
        /// Lists groups. Always returns the empty group (friGruppeId = -1).
        /// </summary>
        /// <param name="groupType">Which type of groups are listable</param>
        /// <param name="transaction">The transaction helper to use for this call (if used inside other calls)</param>
        /// <returns>A list of GroupData containing all groups in the database</returns>
        internal List<GroupCargo> ListGroups(GroupType groupType, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { groupType, transaction });
            List<GroupCargo> groups;
            // Uses the caller's transaction when one is given, otherwise an own one. Only the
            // owner of the transaction may abort or finalize it, so every method checks whether
            // the transaction argument was null before doing so.
            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            try
            {
                groups = _groupSqlDb.ListGroups(groupType, transactionHelper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av gruppering", ex);
                // Aborts only a transaction this call opened itself. A shared transaction is left
                // for its owner to abort, and the exception is rethrown so that owner sees it.
                if (transaction == null)
                    transactionHelper.Abort();

                throw;
            }
            finally
            {
                // Runs on both success and failure, so a transaction this call opened is always
                // finalized, even after an abort.
                if (transaction == null)
                    transactionHelper.FinalizeTransaction();
            }

            Log.TraceExit(groups);
            return groups;
        }

        /// <summary>
        /// Saves a group.
        /// Returns FriGruppeId of the saved group.
        /// </summary>
        /// <param name="group">The group to be saved</param>
        /// <returns>FriGruppeId of the saved group</returns>
        public int SaveGroup(GroupCargo group)
        {
            return SaveGroup(group, null);
        }

        /// <summary>
        /// Saves a group.
        /// Returns FriGruppeId of the saved group.
        /// </summary>
        /// <param name="group">The group to be saved</param>
        /// <param name="transaction">The transaction helper to use for this call (if used inside other calls)</param>
        /// <returns>FriGruppeId of the saved group</returns>
        private int SaveGroup(GroupCargo group, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { group, transaction });
            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            try
            {
                // A FriGruppeId of -1 marks a group that is not stored yet. It gets a fresh id
                // before the insert, and that id is written back onto the cargo.
                if (group.FriGruppeId == -1)
                {
                    // Runs inside the same transaction as the insert that follows, so the id
                    // lookup and the insert share one unit of work.
                    group.FriGruppeId = GetNextAvailableGroupId(transactionHelper);
                    _groupSqlDb.NewGroup(group, transactionHelper);
                }
                else
                {
                    // Any id other than -1 is treated as an existing group and updated in place.
                    _groupSqlDb.UpdateGroup(group, transactionHelper);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Exception while saving group", ex);

                if (transaction == null)
                    transactionHelper.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                    transactionHelper.FinalizeTransaction();
            }

            Log.TraceExit(group.FriGruppeId);
            // Returns the id from the cargo, which for a new group is the one assigned above.
            return group.FriGruppeId;
        }

        /// <summary>
        /// Deletes a group
        /// </summary>
        /// <param name="frigruppeId">Group id for group to delete</param>
        public void DeleteGroup(int frigruppeId)
        {
            DeleteGroup(frigruppeId, null);
        }

        /// <summary>
        /// Deletes a group
        /// </summary>
        /// <param name="frigruppeId">Group id for group to delete</param>
        /// <param name="transaction">The transaction helper to use for this call (if used inside other calls)</param>
        private void DeleteGroup(int frigruppeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { frigruppeId, transaction });
            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            try
            {
                _groupSqlDb.DeleteGroup(frigruppeId, transactionHelper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Exception while deleting group", ex);

                if (transaction == null)
                    transactionHelper.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                    transactionHelper.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Gets a GroupId that is not used in the database.
        /// </summary>
        /// <param name="transaction">The transaction helper to use for this call (if used inside other calls)</param>
        /// <returns>FriGruppeId that can still be used.</returns>
        private int GetNextAvailableGroupId(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction });
            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            int nextGroupId;
            try
            {
                nextGroupId = _groupSqlDb.GetNextAvailableGroupId(transactionHelper);
            }
            catch (Exception ex)
            {
                // Reuses the message text from DeleteGroup, although this method only looks up the
                // next free id.
                Log.TraceCatch("Exception while deleting group", ex);

                if (transaction == null)
                    transactionHelper.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                    transactionHelper.FinalizeTransaction();
            }

            Log.TraceExit(nextGroupId);
            return nextGroupId;
        }

        /// <summary>
        /// Checks to see if a position is member of a specific subgroup of a group
        /// </summary>
        /// <param name="positionId">The position to check membership for</param>
        /// <param name="groupName">The group to check for</param>
        /// <param name="subgroupName">The subgroup to check for</param>
        /// <returns>Te status of the membership</returns>
        public bool IsPositionMemberOfGroupAndSubGroup(long positionId, string groupName, string subgroupName)
        {
            return IsPositionMemberOfGroupAndSubGroup(positionId, groupName, subgroupName, null);
        }

        /// <summary>
        /// Checks to see if a position is member of a specific subgroup of a group
        /// </summary>
        /// <param name="positionId">The position to check membership for</param>
        /// <param name="groupName">The group to check for</param>
        /// <param name="subgroupName">The subgroup to check for</param>
        /// <param name="transaction">The transaction helper to use for this call (if used inside other calls)</param>
        /// <returns>Te status of the membership</returns>
        internal bool IsPositionMemberOfGroupAndSubGroup(long positionId, string groupName, string subgroupName, ITransactionHelper transaction)
        {
            // Only the names and the transaction are traced; positionId is not part of the trace
            // entry.
            Log.TraceEntry(new object[] { new { groupName, subgroupName, transaction } });
            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            bool result;
            try
            {
                result = _subGroupSqlDb.IsPositionMemberOfGroupAndSubGroup(positionId, groupName, subgroupName, transactionHelper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);

                if (transaction == null)
                    transactionHelper.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                    transactionHelper.FinalizeTransaction();
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Lists subgroups in a group or all subgroups. Always returns the empty subgroup (friGruppeUtvalgNr = -1).
        /// </summary>
        /// <param name="frigruppeId">Which group id the subgroups should be listed from</param>
        /// <returns>A list of SubGroupCargo containing all subgroups in the group</returns>
        public List<SubGroupCargo> ListSubGroups(int? frigruppeId = null)
        {
            return ListSubGroups(frigruppeId, null);
        }

        /// <summary>
        /// Lists subgroups in a group or all subgroups. Always returns the empty subgroup (friGruppeUtvalgNr = -1).
        /// </summary>
        /// <param name="frigruppeId">Which group id the subgroups should be listed from</param>
        /// <param name="transaction">The transaction helper to use for this call (if used inside other calls)</param>
        /// <returns>A list of SubGroupCargo containing all subgroups in the group</returns>
        private List<SubGroupCargo> ListSubGroups(int? frigruppeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { frigruppeId, transaction });
            List<SubGroupCargo> subGroups;
            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            try
            {
                subGroups = _subGroupSqlDb.ListSubGroups(frigruppeId, transactionHelper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av gruppering utvalg", ex);
                if (transaction == null)
                    transactionHelper.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                    transactionHelper.FinalizeTransaction();
            }

            Log.TraceExit(subGroups);
            return subGroups;
        }

        /// <summary>
        /// Saves a subgroup to a group
        /// </summary>
        /// <param name="subGroupCargo">The subgroup and group information</param>
        public void SaveSubGroup(SubGroupCargo subGroupCargo)
        {
            SaveSubGroup(subGroupCargo, null);
        }

        /// <summary>
        /// Saves a subgroup to a group
        /// </summary>
        /// <param name="subGroupCargo">The subgroup and group information</param>
        /// <param name="transaction">The transaction helper to use for this call (if used inside other calls)</param>
        private void SaveSubGroup(SubGroupCargo subGroupCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { subGroupCargo, transaction });
            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            try
            {
                _subGroupSqlDb.NewSubGroup(subGroupCargo, transactionHelper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Exception while saving sub group", ex);

                if (transaction == null)
                    transactionHelper.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                    transactionHelper.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Deletes subgroups.
        /// </summary>
        /// <param name="groupId">Which group to delete from</param>
        /// <param name="subGroupId">Which subgroup to delete. Leave empty to delete all subgroups to the group</param>
        /// <param name="transaction">The transaction helper to use for this call (if used inside other calls)</param>
        public void DeleteSubGroups(int groupId, int? subGroupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { groupId, subGroupId, transaction });
            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            try
            {
                _subGroupSqlDb.DeleteSubGroups(groupId, subGroupId, transactionHelper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Exception while deleting subgroups", ex);

                if (transaction == null)
                    transactionHelper.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                    transactionHelper.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Deletes references in other tables to group and/or subgroup
        /// </summary>
        /// <param name="groupId">Which group to delete for</param>
        /// <param name="subGroupId">Which subgroup to delete for. Leave empty to delete for all subgroups to the group</param>
        /// <param name="transaction">The transaction helper to use for this call (if used inside other calls)</param>
        private void DeleteSubGroupReferences(int groupId, int? subGroupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { groupId, subGroupId, transaction });
            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            try
            {
                _subGroupSqlDb.DeleteSubGroupsReferences(groupId, subGroupId, transactionHelper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Exception while deleting references to groups and subgroups", ex);

                if (transaction == null)
                    transactionHelper.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                    transactionHelper.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Lists all position ids for the subgroup
        /// </summary>
        /// <param name="subgroup">The subgroup to list position ids for</param>
        /// <returns>The position ids linked to the subgroup</returns>
        public List<long> ListPositionIdsBySubgroup(SubGroupCargo subgroup)
        {
            return ListPositionIdsBySubgroup(subgroup, null);
        }

        /// <summary>
        /// Lists all position ids for the subgroup
        /// </summary>
        /// <param name="subgroup">The subgroup to list position ids for</param>
        /// <param name="transaction">The transaction helper to use for this call (if used inside other calls)</param>
        /// <returns>The position ids linked to the subgroup</returns>
        internal List<long> ListPositionIdsBySubgroup(SubGroupCargo subgroup, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { subgroup, transaction });
            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Tracing and return happen inside the try block, so the finally block still
                // finalizes an own transaction after the value is returned.
                var positionIds = _subGroupSqlDb.ListPositionIdsBySubgroup(subgroup, transactionHelper);

                Log.TraceExit(positionIds);
                return positionIds;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Exception while listing position ids for subgroup", ex);

                if (transaction == null)
                    transactionHelper.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                    transactionHelper.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Deletes subgroup assignments
        /// </summary>
        /// <param name="groupId">Which group to delete from</param>
        /// <param name="subGroupId">Which subgroup to delete. Can be empty = all subgroups to the group</param>
        public void DeleteSubgroupAssignments(int groupId, int? subGroupId = null)
        {
            DeleteSubgroupAssignments(groupId, subGroupId, null);
        }

        /// <summary>
        /// Deletes subgroup assignments
        /// </summary>
        /// <param name="groupId">Which group to delete from</param>
        /// <param name="subGroupId">Which subgroup to delete. Can be empty = all subgroups to the group</param>
        /// <param name="transaction">The transaction helper to use for this call (if used inside other calls)</param>
        internal void DeleteSubgroupAssignments(int groupId, int? subGroupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { groupId, subGroupId, transaction });
            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            try
            {
                _subGroupSqlDb.DeleteSubgroupAssignments(groupId, subGroupId, transactionHelper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Exception while deleting subgroup assignments", ex);

                if (transaction == null)
                    transactionHelper.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                    transactionHelper.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Saves subgroup assignments
        /// </summary>
        /// <param name="subgroup">Subgroup to save assignments to</param>
        /// <param name="positionIds">Position ids to assign the subgroup with</param>
        public void SaveSubgroupAssignments(SubGroupCargo subgroup, List<long> positionIds)
        {
            SaveSubgroupAssignments(subgroup, positionIds, null);
        }

        /// <summary>
        /// Saves subgroup assignments
        /// </summary>
        /// <param name="subgroup">Subgroup to save assignments to</param>
        /// <param name="positionIds">Position ids to assign the subgroup with</param>
        /// <param name="transaction">The transaction helper to use for this call (if used inside other calls)</param>
        internal void SaveSubgroupAssignments(SubGroupCargo subgroup, List<long> positionIds, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { subgroup, positionIds, transaction });
            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Passes this method's transaction on. When it is an own transaction, the inner
                // overload treats it as shared and leaves abort and finalize to this method.
                SaveSubgroupAssignments(subgroup.FriGruppeId, subgroup.FriGruppeUtvalgNr, positionIds, transactionHelper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Exception while saving position ids for subgroup", ex);

                if (transaction == null)
                    transactionHelper.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                    transactionHelper.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Saves subgroup assignments
        /// </summary>
        /// <param name="groupId">The group this subgroup belongs to</param>
        /// <param name="subgroupId">The subgroup to save assignments to</param>
        /// <param name="positionIds">List of position ids to save</param>
        public void SaveSubgroupAssignments(int groupId, int subgroupId, List<long> positionIds)
        {
            SaveSubgroupAssignments(groupId, subgroupId, positionIds, null);
        }

        /// <summary>
        /// Saves subgroup assignments
        /// </summary>
        /// <param name="groupId">The group this subgroup belongs to</param>
        /// <param name="subgroupId">The subgroup to save assignments to</param>
        /// <param name="positionIds">List of position ids to save</param>
        /// <param name="transaction">The transaction helper to use for this call (if used inside other calls)</param>
        internal void SaveSubgroupAssignments(int groupId, int subgroupId, List<long> positionIds, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { new { groupId, subgroupId, positionIds, transaction } });
            var transactionHelper = DataHelper.GetTransactionObject(transaction);

            try
            {
                // Assignments are saved one call per position id, in list order. An empty list
                // saves nothing. If one save fails, earlier saves in an own transaction are
                // aborted together with it.
                foreach (var positionId in positionIds)
                {
                    _subGroupSqlDb.SaveSubgroupAssignment(groupId, subgroupId, positionId, transactionHelper);
                }
            }
            catch(Exception ex)
            {
                Log.TraceCatch(ex);

                if (transaction == null)
                    transactionHelper.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                    transactionHelper.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Saves a group and subgroups. If a subgroup is removed it is removed.
        /// Also tries to remove all references in other tables
        /// </summary>
        /// <param name="group">The group to save information for</param>
        /// <param name="subGroups">List of subgroups to save</param>
        public void SaveGroupAndSubGroups(GroupCargo group, List<SubGroupCargo> subGroups)
        {
            SaveGroupAndSubGroups(group, subGroups, null);
        }

        /// <summary>
        /// Saves a group and subgroups. If a subgroup is removed it is removed.
        /// Also tries to remove all references in other tables
        /// </summary>
        /// <param name="group">The group to save information for</param>
        /// <param name="subGroups">List of subgroups to save</param>
        /// <param name="transaction">The transaction helper to use for this call (if used inside other calls)</param>
        internal void SaveGroupAndSubGroups(GroupCargo group, List<SubGroupCargo> subGroups, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { group, subGroups, transaction });
            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            try
            {
                // A null list is treated as empty, so every stored subgroup of the group is
                // deleted below.
                subGroups = subGroups ?? new List<SubGroupCargo>(0);
                // The group is saved first, so a new group has its id before the subgroups are
                // compared and stamped with it.
                var groupId = SaveGroup(group, transactionHelper);
                var newSubGroups = new List<SubGroupCargo>();

                // Get old subgroups for comparison
                var oldSubGroups = _subGroupSqlDb.ListSubGroups(groupId, transactionHelper).OrderBy(x => x.FriGruppeUtvalgNr);

                foreach (var savingSubGroup in subGroups)
                {
                    // Every incoming subgroup is stamped with the group's id, whatever id it
                    // carried before.
                    savingSubGroup.FriGruppeId = group.FriGruppeId;
                    // Is this a new subgroup? friGruppeUtvalgNr are allways < 0, but can't be -1 if we want wtDops to treat it properly
                    if (savingSubGroup.FriGruppeUtvalgNr < 0)
                    {
                        newSubGroups.Add(savingSubGroup);
                        continue;
                    }
                 


                    // Matching is by FriGruppeUtvalgNr only. A non-negative number with no stored
                    // counterpart is neither updated nor inserted.
                    var oldSubGroup = oldSubGroups.FirstOrDefault(x => x.FriGruppeUtvalgNr == savingSubGroup.FriGruppeUtvalgNr);
                    if (oldSubGroup != null)
                    {
                        // Only the name is compared, and the update is issued only when the name
                        // differs.
                        if (oldSubGroup.FriGruppeUtvalgNavn != savingSubGroup.FriGruppeUtvalgNavn)
                            _subGroupSqlDb.UpdateSubGroupName(savingSubGroup.FriGruppeId, savingSubGroup.FriGruppeUtvalgNr, savingSubGroup.FriGruppeUtvalgNavn, transactionHelper);
                    }
                }

                // Remove old subgroups not in the savingData
                foreach (var deleteSubGroup in oldSubGroups)
                {
                    // Any stored subgroup whose number is absent from the incoming list is
                    // removed, together with its assignments and references.
                    if (subGroups.FirstOrDefault(x => x.FriGruppeUtvalgNr == deleteSubGroup.FriGruppeUtvalgNr) == null)
                    {
                        // Assignments and references are removed before the subgroup row itself,
                        // so no rows are left pointing at a subgroup that no longer exists.
                        DeleteSubgroupAssignments(deleteSubGroup.FriGruppeId, deleteSubGroup.FriGruppeUtvalgNr, transactionHelper);
                        DeleteSubGroupReferences(deleteSubGroup.FriGruppeId, deleteSubGroup.FriGruppeUtvalgNr, transactionHelper);
                        DeleteSubGroups(deleteSubGroup.FriGruppeId, deleteSubGroup.FriGruppeUtvalgNr, transactionHelper);
                    }
                }

                // Add new ones
                if (newSubGroups.Count > 0)
                {
                    // Re-read after the deletions, so numbers freed above can be handed out again
                    // to the new subgroups.
                    var subGroupIds = _subGroupSqlDb.ListSubGroups(groupId, transactionHelper).Select(x => x.FriGruppeUtvalgNr).ToList();
                    // New subgroups with a blank or whitespace-only name are skipped without an
                    // error and are not saved.
                    foreach (var newSubgroup in newSubGroups.Where(g => g.FriGruppeUtvalgNr < 0 && !string.IsNullOrWhiteSpace(g.FriGruppeUtvalgNavn)))
                    {
                        // For example, with stored numbers {1, 2, 4} the first new subgroup gets 3
                        // and the next one gets 5.
                        newSubgroup.FriGruppeUtvalgNr = GetNextAvailableGroupIdInSequence(subGroupIds);
                        // The number just assigned is added to the list, so the next iteration
                        // cannot hand out the same number.
                        subGroupIds.Add(newSubgroup.FriGruppeUtvalgNr);
                        // The insert runs in the same transaction as the deletions above. A
                        // failure here therefore aborts the whole save when this call owns the
                        // transaction.
                        SaveSubGroup(newSubgroup, transactionHelper);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);

                if (transaction == null)
                    transactionHelper.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                    transactionHelper.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Get next availble gorup id in the gven sequence of group ids
        /// </summary>
        /// <param name="subGroupIds">Group ids</param>
        /// <returns>Next group id in sequence</returns>
        public int GetNextAvailableGroupIdInSequence(List<int> subGroupIds)
        {
            Log.TraceEntry(new object[] { subGroupIds });

            // Numbering starts at 1. A null or empty list yields 1.
            var nextGroupId = 1;

            if (subGroupIds == null || subGroupIds.Count == 0)
            {
                Log.TraceExit();
                return nextGroupId;                    
            }

            // Walks the numbers in ascending order and returns the first gap. For example, {1, 2,
            // 3} has no gap, so the result is 4, and {2, 3} returns 1.
            foreach (var groupId in subGroupIds.OrderBy(x => x))
            {
                // Numbers below the counter, such as -1 or a zero, are skipped.
                if (groupId < nextGroupId)
                    continue;

                if (groupId == nextGroupId)
                {
                    nextGroupId++;
                }
                else
                {
                    Log.TraceExit(nextGroupId);
                    return nextGroupId;
                }
            }



            Log.TraceExit(nextGroupId);
            return nextGroupId;
        }

        /// <summary>
        /// Checks to see if any references of a group would be removed if subGroups was saved
        /// </summary>
        /// <param name="groupId">Which group to check</param>
        /// <param name="subGroups">To which subgroups with to check</param>
        /// <returns>If group has references that would be removed or not</returns>
        public bool CheckIfReferencesWouldChange(int groupId, List<int> subGroups)
        {
            return CheckIfReferencesWouldChange(groupId, subGroups, null);
        }

        /// <summary>
        /// Checks to see if any references of a group would be removed if subGroups was saved
        /// </summary>
        /// <param name="groupId">Which group to check</param>
        /// <param name="subGroups">To which subgroups with to check</param>
        /// <param name="transaction">The transaction helper to use for this call (if used inside other calls)</param>
        /// <returns>If group has references that would be removed or not</returns>
        internal bool CheckIfReferencesWouldChange(int groupId, List<int> subGroups, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { groupId, subGroups, transaction });
            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The answer comes entirely from the data layer; this method only wraps it in
                // transaction handling.
                var result = _subGroupSqlDb.CheckIfReferencesWouldChangeForSubGroup(groupId, subGroups, transactionHelper);
                Log.TraceExit(result);
                return result;
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);

                if (transaction == null)
                    transactionHelper.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                    transactionHelper.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Deletes group and subgroups. Also removes references for all subgroups if references would be deleted
        /// and no override message is submitted
        /// </summary>
        /// <param name="groupId">Which group to delete information for</param>
        public void DeleteGroupAndSubGroups(int groupId)
        {
            DeleteGroupAndSubGroups(groupId, null);
        }

        /// <summary>
        /// Deletes group and subgroups. Also removes references for all subgroups if references would be deleted
        /// and no override message is submitted
        /// </summary>
        /// <param name="groupId">Which group to delete information for</param>
        /// <param name="transaction">The transaction helper to use for this call (if used inside other calls)</param>
        internal void DeleteGroupAndSubGroups(int groupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { groupId, transaction });
            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Deletes in dependent-first order: assignments, then references, then subgroups,
                // and the group row last. A null subgroup id means every subgroup of the group.
                DeleteSubgroupAssignments(groupId, null, transactionHelper);
                DeleteSubGroupReferences(groupId, null, transactionHelper);
                DeleteSubGroups(groupId, null, transactionHelper);
                // Passes on the shared transaction, so all four deletes succeed or fail together
                // when this method owns the transaction.
                DeleteGroup(groupId, transactionHelper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);

                if (transaction == null)
                    transactionHelper.Abort();

                throw;
            }
            finally
            {
                if (transaction == null)
                    transactionHelper.FinalizeTransaction();
            }

            Log.TraceExit();
        }

    }
}
