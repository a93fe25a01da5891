using MethodBoundaryAspect.Fody.Attributes;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using System.Collections.Generic;
using System.Linq;
using SupportLibrary.Data;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Staffing.SkillSets;
using Calmeria.DataAccess.Staffing;

namespace Calmeria.Service.Staffing
{
    [Log]
    public class SkillSetService : AbstractService
    {
        public const string SkillInUseByPublishedShifts = "skill_in_use_published_shift";

        private readonly SkillSetSqlDb _sqlDb = new SkillSetSqlDb();
        private readonly AuditLogService _auditLogService = new AuditLogService();

        /// <summary>
        /// Replaces the current skill assignments with the given ones for an employee.
        /// </summary>
        public void SaveSkillAssignmentsForEmployee(int employeeId, List<int> skillIds) => SaveSkillAssignmentsForEmployee(employeeId, skillIds, null);

        /// <summary>
        /// Replaces the current skill assignments with the given ones for an employee.
        /// </summary>
        internal void SaveSkillAssignmentsForEmployee(int employeeId, List<int> skillIds, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t =>
            {
                // Get the current skill assignments before changes for easier audit logging later
                var original = ListSkillAssignmentsForEmployee(employeeId, t);

                // All rows are deleted and then rewritten, so the save replaces the set. A null or
                // empty skillIds leaves the employee with no skills.
                DeleteSkillAssignmentsForEmployee(employeeId, t);
                if (skillIds?.Count > 0)
                {
                    _sqlDb.SaveSkillAssignmentsForEmployee(employeeId, skillIds, t);
                }

                // This runs inside the same transaction, so an audit failure rolls back the
                // assignment change too.
                AuditLogSkillAssignments(original, skillIds, employeeId, t);
            });
        }

        /// <summary>
        /// Deletes all current skill assignments for given employee.
        /// </summary>
        public void DeleteSkillAssignmentsForEmployee(int employeeId) => DeleteSkillAssignmentsForEmployee(employeeId, null);

        /// <summary>
        /// Deletes all current skill assignments for given employee.
        /// </summary>
        internal void DeleteSkillAssignmentsForEmployee(int employeeId, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t => { _sqlDb.DeleteSkillAssignmentsForEmployee(employeeId, t); });
        }

        #region Skill Sets

        /// <summary>
        /// Fetches the given skill set and ALL the skills assigned to it in other words.
        /// </summary>
        public SkillSetCargo GetSkillSetWithSkills(int skillSetId) => GetSkillSetWithSkills(skillSetId, null);

        /// <summary>
        /// Fetches the given skill set and ALL the skills assigned to it in other words.
        /// </summary>
        internal SkillSetCargo GetSkillSetWithSkills(int skillSetId, ITransactionHelper transaction)
        {
            SkillSetCargo skillSet = null;
            DataHelper.TransactionWrapper(transaction, t =>
            {
                // A missing id gives null rather than an exception. Skills are loaded only when
                // the set exists.
                skillSet = ListSkillSetsWithoutSkills(t, new List<int>{skillSetId}).FirstOrDefault();
                if (skillSet != null)
                {
                    skillSet.Skills = _sqlDb.ListSkills(skillSetId, t);
                }
            });
            return skillSet;
        }

        /// <summary>
        /// Lists all assigned skills for given employee.
        /// </summary>
        public List<int> ListEmployeeSkillAssignments(int employeeId) => ListSkillAssignmentsForEmployee(employeeId, null);

        /// <summary>
        /// Lists all Skill Assignments for the given employees or everyone.
        /// </summary>
        /// <param name="employeeIds">If provided, will get skill assignments for the given employees. Otherwise for everyone. Keys are employeeIds.</param>
        public Dictionary<int, List<int>> ListAssignedSkillsForEmployeesOrEveryone(List<int> employeeIds = null) => ListAssignedSkillsForEmployeesOrEveryone(null, employeeIds);

        /// <summary>
        /// Lists all assigned skills for given employee.
        /// </summary>
        internal List<int> ListSkillAssignmentsForEmployee(int employeeId, ITransactionHelper transaction) =>
            // Simply take the 1st element to see if there is any skill assignments for given employee
            ListAssignedSkillsForEmployeesOrEveryone(transaction, new List<int>() { employeeId }).Values.FirstOrDefault() ?? new List<int>();

        /// <summary>
        /// Lists all Skill Assignments for the given employees or everyone.
        /// </summary>
        internal Dictionary<int, List<int>> ListAssignedSkillsForEmployeesOrEveryone(ITransactionHelper transaction, List<int> employeeIds = null)
        {
            return DataHelper.TransactionWrapper(transaction, t => 
                _sqlDb.ListAssignedSkillsForEmployees(employeeIds, t)
            );
        }

        /// <summary>
        /// Lists skill sets without their associated skills.
        /// </summary>
        public List<SkillSetCargo> ListSkillSetsWithoutSkills(List<int> skillSetIds = null) => ListSkillSetsWithoutSkills(null, skillSetIds);

        /// <summary>
        /// Lists skill sets without their associated skills.
        /// </summary>
        internal List<SkillSetCargo> ListSkillSetsWithoutSkills(ITransactionHelper transaction, List<int> skillSetIds = null)
        {
            return DataHelper.TransactionWrapper(transaction, t => _sqlDb.ListSkillSetsWithoutSkills(skillSetIds, t));
        }

        /// <summary>
        /// List all skillsetcargos with skills
        /// </summary>
        /// <returns></returns>
        public List<SkillSetCargo> ListSkillSetsWithSkills() => ListSkillSetsWithSkills(null);

        /// <summary>
        /// List all skillsetcargos with skills
        /// </summary>
        /// <returns></returns>
        internal List<SkillSetCargo> ListSkillSetsWithSkills(ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t =>
            {
                var skillSets = ListSkillSetsWithoutSkills(t);
                _sqlDb.ListSkills(null, t).GroupBy(x => x.SkillSetId).ToList().ForEach(x => {
                    // Find returns null for a group whose SkillSetId matches no listed skill set,
                    // and setting Skills on it then throws a NullReferenceException. Skill sets
                    // with no skills keep whatever Skills value the data layer gave them.
                    skillSets.Find(y => y.Id == x.Key).Skills = x.ToList();
                });

                return skillSets;
            });
        }

        /// <summary>
        /// Deletes given skill set, includes the skills contained within.
        /// </summary>
        public void DeleteSkillSet(int skillSetId, bool checkForSkillsInUseBeforeDeletion) => DeleteSkillSet(skillSetId, checkForSkillsInUseBeforeDeletion, null);

        /// <summary>
        /// Deletes given skill set, includes the skills contained within.
        /// </summary>
        internal void DeleteSkillSet(int skillSetId, bool checkForSkillsInUseBeforeDeletion, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t => 
            {
                // 1. Validate that it isn't in use
                ValidateSkillSetIsntInUse(skillSetId, checkForSkillsInUseBeforeDeletion, t);

                // 2. Delete all the skills 
                _sqlDb.DeleteSkillsForSkillSetId(skillSetId, null, t);

                // Get the current skill set before changes for easier audit logging later
                var original = ListSkillSetsWithoutSkills(t, new List<int>{skillSetId}).First();

                // 3. Delete skill set
                _sqlDb.DeleteSkillSet(skillSetId, t);
                
                // 4. Save audit log entry about skill set delete
                SaveSkillSetAuditChanges(original, null, t);
            });
        }

        /// <summary>
        /// Saves the given skill set (including its skills) into database.
        /// </summary>
        public int SaveSkillSet(SkillSetCargo cargo, bool checkForSkillsInUseBeforeDeletion) => SaveSkillSet(cargo, checkForSkillsInUseBeforeDeletion, null);

        /// <summary>
        /// Saves the given skill set (including its skills) into database.
        /// </summary>
        internal int SaveSkillSet(SkillSetCargo cargo, bool checkForSkillsInUseBeforeDeletion, ITransactionHelper transaction)
        {
            // Validation runs before any transaction opens, so an invalid cargo never touches the
            // database.
            cargo.ValidateCargo();

            DataHelper.TransactionWrapper(transaction, t =>
            {
                // Get the current skill set before changes for easier audit logging later
                SkillSetCargo original = null;

                // 1. Save skill set
                if (cargo.IsNew)
                {
                    cargo.Id = _sqlDb.AddSkillSet(cargo, t);
                    // The new id exists only after the insert, so the skills are pointed at it
                    // here, before SaveSkills writes them.
                    cargo.UpdateSkillsFromSkillSetId();
                }
                else
                {
                    // The original must be read before the update and the skill deletes so the
                    // audit diff compares the old state with the new.
                    original = GetSkillSetWithSkills(cargo.Id, t);
                    _sqlDb.UpdateSkillSet(cargo, t);
                    // Only skills missing from cargo.Skills are removed. If cargo.Skills is null,
                    // the Any call inside throws.
                    DeleteSkillsForSkillSet(cargo, checkForSkillsInUseBeforeDeletion, t);
                }

                // 2. Save skills
                if (cargo.Skills?.Count > 0)
                {
                    // Skills with IsNew are inserted and get their generated ids. Existing skills
                    // are updated in place.
                    SaveSkills(cargo.Skills, t);
                }

                // 3. Save audit changes
                SaveSkillSetAuditChanges(original, cargo, t);
            });

            // For a new skill set this is the id the insert created. The cargo passed in is also
            // changed in place.
            return cargo.Id;
        }

        #endregion

        /// <summary>
        /// Saves audit change log regarding skill set changes.
        /// </summary>
        private void SaveSkillSetAuditChanges(SkillSetCargo original, SkillSetCargo updated, ITransactionHelper t)
        {
            // A null original means an add and a null updated means a delete. Either side becomes
            // an empty skill list for the list diff.
            var originalSkills = original?.Skills ?? new List<SkillCargo>();
            var updatedSkills = updated?.Skills ?? new List<SkillCargo>();

            // The keys passed in here appear to tell the list diff how to match and compare
            // skills. SkillSetsName is always included, so each skill line can name its set.
            var skillsAuditOptions = new AuditListChangeOptions(
                AuditLogDataKey.SkillUpdated,
                AuditLogDataKey.SkillSetId,
                AuditLogDataKey.SkillDeleted
            )
            {
                AuditKeysToAlwaysInclude = new List<AuditLogDataKey>
                {
                    AuditLogDataKey.SkillSetName
                },
            };

            var skillChanges = originalSkills.GetAuditChangesForList(updatedSkills, skillsAuditOptions);

            var auditResult = AuditChangeExtensions.GetAuditChanges(original, updated, new AuditObjectChangeOptions(
                AuditEventType.SkillSetUpdated,
                AuditEventType.SkillSetCreated,
                AuditEventType.SkillSetDeleted
            )
            {
                AuditKeysToAlwaysInclude = new List<AuditLogDataKey>
                {
                    AuditLogDataKey.SkillSetName,
                    AuditLogDataKey.SkillName
                },
                DataMapsToAdd = new List<Dictionary<AuditLogDataKey, List<AuditLogCargoData>>>
                {
                    skillChanges,
                }
            });

            // No changes? Don't bother saving to audit log
            if (!auditResult.HasChanges) return;

            // Skill set changes are logged under the internal system identity. Assignment changes
            // are logged under the employee's own identity.
            var auditLog = AuditLogService.CreateAuditLogEntry(AuditIdentity.InternalSystemIdentity(), auditResult);
            _auditLogService.SaveNewLogEntry(auditLog, t);
        }

        /// <summary>
        /// Deletes all skills for given skills skill set. Method will check which skills are already in the database, and only delete those which are no longer
        /// included in the given skill set cargo.
        /// </summary>
        private void DeleteSkillsForSkillSet(SkillSetCargo cargo, bool checkForSkillsInUseBeforeDeletion, ITransactionHelper t)
        {
            var skillIdsToDelete = _sqlDb
                .ListSkills(cargo.Id, t)
                .Where(x => !cargo.Skills.Any(y => y.Id == x.Id))
                .Select(x => x.Id)
                .ToList();

            // If nothing is removed, the skip means a skill set whose kept skills are in use can
            // still be saved.
            if (skillIdsToDelete.Count == 0) return;

            // Only the skills about to be deleted are checked, not the whole set.
            ValidateSkillSetIsntInUse(cargo.Id, checkForSkillsInUseBeforeDeletion, t, skillIdsToDelete);

            _sqlDb.DeleteSkillsForSkillSetId(cargo.Id, skillIdsToDelete, t);
        }

        /// <summary>
        /// Checks both the given skills and skill set if they are in use. If they are in use skills or skill set will not be deleted.
        /// </summary>
        private void ValidateSkillSetIsntInUse(int skillSetId, bool checkForSkillsInUseBeforeDeletion, ITransactionHelper t, List<int> skillIdsInvolved = null)
        {
            // Check if any of the skills we are about to delete is assigned to employees
            if (_sqlDb.IsAnySkillForSkillSetBeingUsedByEmployees(skillSetId, skillIdsInvolved, t))
            {
                throw new ValidationException(Resources.WinTid.SkillInUseCantDelete);
            }

            if (!checkForSkillsInUseBeforeDeletion) return;

            // Check if any of the skills we are about to delete is included in a published shift planning
            if (_sqlDb.IsAnySkillForSkillSetBeingUsedByPublishedShifts(
                skillSetId,
                skillIdsInvolved,
                t))
            {
                // ErrorCode and ResourceName let callers spot this case and handle it apart from
                // the assignment error above.
                throw new ValidationException("Skills to delete are in use by published shifts") { ErrorCode = SkillInUseByPublishedShifts, ResourceName = nameof(SkillInUseByPublishedShifts) };
            }
        }

        /// <summary>
        /// Saves the given list of skills to the database.
        /// </summary>
        private void SaveSkills(IEnumerable<SkillCargo> skills, ITransactionHelper t)
        {
            foreach (var skill in skills)
            {
                if (skill.IsNew)
                {
                    skill.Id = _sqlDb.AddSkill(skill, t);
                }
                else
                {
                    _sqlDb.UpdateSkill(skill, t);
                }
            }
        }

        /// <summary>
        /// Saves audit changes regarding skill assignments for given employee.
        /// </summary>
        private void AuditLogSkillAssignments(List<int> original, List<int> updated, int employeeId, ITransactionHelper t)
        {
            // The comparison is order-sensitive, so the same skill ids in a different order still
            // count as a change and get logged. A null list and an empty list are treated alike,
            // so clearing an employee with no skills writes nothing.
            if ((original ?? new List<int>()).SequenceEqual(updated ?? new List<int>())) return;

            // This is a bit of custom audit logging where we need to map skill ids to full skill and skill set cargos,
            // then map those to custom cargos that has only the properties we need for easier audit logging
            var skillMap = GetSkillMap(t);
            var originalSkillsAsAuditable = GetSkillAssignmentsAsAuditable(original, skillMap);
            var updatedSkillsAsAuditable = GetSkillAssignmentsAsAuditable(updated, skillMap);

            var auditListChanges = new AuditListChangeOptions(
                AuditLogDataKey.SkillAssignmentAdded,
                AuditLogDataKey.SkillAssignmentAdded,
                AuditLogDataKey.SkillAssignmentDeleted
            )
            {
                AuditKeysToAlwaysInclude = new List<AuditLogDataKey>
                {
                    AuditLogDataKey.SkillSetName,
                    AuditLogDataKey.SkillName,
                }
            };

            var dataMaps = originalSkillsAsAuditable.GetAuditChangesForList(updatedSkillsAsAuditable, auditListChanges);

            var auditLog = AuditLogService.CreateAuditLogEntry(
                AuditIdentity.FromEmployee(employeeId),
                AuditEventType.EmployeeSkillAssignment,
                dataMaps
            );

            _auditLogService.SaveNewLogEntry(auditLog, t);
        }

        /// <summary>
        /// Gets all skills mapped to skill ids as well as referencing their skill set to make it easier 
        /// to extract skillset name from skill id.
        /// <para><c>Tuple.Item1</c> = <see cref="SkillSetCargo"/></para>
        /// <para><c>Tuple.Item2</c> = <see cref="SkillCargo"/></para>
        /// </summary>
        /// <returns></returns>
        private Dictionary<int, (SkillSetCargo skillSet, SkillCargo skill)> GetSkillMap(ITransactionHelper t)
        {
            var skillSets = ListSkillSetsWithSkills(t);

            var skillMap = new Dictionary<int, (SkillSetCargo skillSet, SkillCargo skill)>();
            foreach (var skillSet in skillSets)
            {
                foreach (var skill in skillSet.Skills)
                {
                    // Dictionary.Add throws on a duplicate key, so each skill id must belong to
                    // exactly one skill set in the listed data.
                    skillMap.Add(skill.Id, (skillSet, skill));
                }
            }

            return skillMap;
        }

        /// <summary>
        /// Takes one "normal list" of skill assignments and converts them into a list of <see cref="SkillAssignmentAuditLogCargo"/>
        /// which can be savd to audit log as the skill assignments is save on a different object (<see cref="SkillAssignmentCargo"/>)
        /// on a different database layer and thus crossing across layers. This method will map skill ids to real skills and skill set cargos.
        /// </summary>
        /// <param name="skillIds"></param>
        /// <param name="skillMap"></param>
        private List<SkillAssignmentAuditLogCargo> GetSkillAssignmentsAsAuditable(
            List<int> skillIds,
            Dictionary<int, (SkillSetCargo skillSet, SkillCargo skill)> skillMap)
        {
            // A null list counts as no assignments.
            return (skillIds ?? new List<int>()).Select(x =>
            {
                // The indexer throws KeyNotFoundException for any assigned skill id that no skill
                // set lists. The map is built inside the same transaction, after the new
                // assignments are written.
                var (skillSetCargo, skillCargo) = skillMap[x];
                return new SkillAssignmentAuditLogCargo(skillSetCargo, skillCargo);
            }).ToList();
        }
    }
}
