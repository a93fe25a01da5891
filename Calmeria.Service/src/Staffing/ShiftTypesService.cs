/*
 * Manages shift types per location: it lists them with a summary of their calculation scheme,
 * validates and saves new or changed ones, deletes unused ones, and writes an audit entry for each
 * change. Each public method passes a null transaction to an internal overload, and the internal
 * overloads run their work through TransactionWrapper so that other services can share one
 * transaction. Saving flows through validation, a license check, a location check, then
 * AddShiftType or UpdateShiftType, and ends in SaveShiftTypeAuditLogChanges within the same
 * transaction. The audit path reads the stored row again after the write, so the logged state is
 * what the database holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using MethodBoundaryAspect.Fody.Attributes;
using Calmeria.Cargo;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Enhet;
using Calmeria.Cargo.Staffing.ShiftType;
using Calmeria.DataAccess.Staffing;
using Calmeria.Resources;
using Calmeria.Service.Beregning;
using Calmeria.Service.Enhet;
using Calmeria.Service.Grunndata;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using static SupportLibrary.Data.DataHelper;

namespace Calmeria.Service.Staffing
{
    /// <summary>
    /// Holds no state besides the four helper objects below, which each service instance creates
    /// for itself.
    /// </summary>
    [Log]
    public class ShiftTypesService : AbstractService
    {
        private readonly ShiftTypesSqlDb _shiftTypesSql = new ShiftTypesSqlDb();
        private readonly SikkerhetService _sikkerhetService = new SikkerhetService();
        private readonly LocationService _locationService = new LocationService();
        private readonly BeregningskjemaService _beregningskjemaService = new BeregningskjemaService();

        /// <summary>
        /// Callers that are not inside a transaction use this overload, which passes null as the
        /// transaction.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IEnumerable<ShiftTypeCargo> ListShiftTypesByLocationId(int locationId) => ListShiftTypesByLocationId(locationId, null);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal IEnumerable<ShiftTypeCargo> ListShiftTypesByLocationId(int locationId, ITransactionHelper transaction) =>
            TransactionWrapper(transaction,
                t =>
                {
                    // The rows from SQL carry only SchemeId, and the next step fills in the Scheme
                    // summary.
                    var shifTypes = _shiftTypesSql.ListShiftTypesByLocationId(locationId, t);
                    return AddSchemesToShiftTypeCargos(shifTypes, t);
                });

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IEnumerable<ShiftTypeCargo> ListShiftTypesByIds(List<int> shiftTypeIds) =>
            ListShiftTypesByIds(shiftTypeIds, null);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal IEnumerable<ShiftTypeCargo> ListShiftTypesByIds(List<int> shiftTypeIds, ITransactionHelper transaction) =>
            TransactionWrapper(transaction,
                t =>
                {
                    var shifts = _shiftTypesSql.ListShiftTypesByIds(shiftTypeIds, t);
                    return AddSchemesToShiftTypeCargos(shifts, t);
                });

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private List<ShiftTypeCargo> AddSchemesToShiftTypeCargos(List<ShiftTypeCargo> shiftTypes, ITransactionHelper t)
        {
            // Duplicate and null scheme ids are dropped so the scheme lookup runs once with a
            // short list; for example, SchemeIds [3, null, 3, 5] become [3, 5].
            var schemeIds = shiftTypes.Select(st => st.SchemeId).Distinct().Where(schemeId => schemeId.HasValue).Cast<int>().ToList();
            var shiftTypeSchemes = ListShiftTypeSchemes(schemeIds, t);
            // List.Find returns null when no scheme matches, so shift types without a SchemeId, or
            // whose scheme was not returned, end up with a null Scheme.
            shiftTypes.ForEach(shiftType =>
                shiftType.Scheme = shiftTypeSchemes.Find(sts => sts.SchemeId == shiftType.SchemeId));
            return shiftTypes;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal ShiftTypeCargo GetShiftTypesCargo(int shiftTypeId, ITransactionHelper transaction) =>
            TransactionWrapper(transaction,
                t =>
                {
                    // Unlike the list methods, this lookup does not attach the Scheme summary.
                    var shiftTypes = _shiftTypesSql.ListShiftTypesByIds(new List<int> { shiftTypeId }, t);
                    // Only one id is requested, so a match means the first element is that shift
                    // type; if nothing matches, the result is null.
                    if (shiftTypes.Exists(x => x.Id == shiftTypeId))
                    {
                        return shiftTypes[0];
                    }
                    return null;
                });

        [MethodImpl(MethodImplOptions.AggressiveInlining)]

        public void SaveShiftType(ShiftTypeCargo cargo) => SaveShiftType(cargo, null);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void SaveShiftType(ShiftTypeCargo cargo, ITransactionHelper transaction)
        {
            // Name must contain something other than whitespace, but ColorCode only has to be
            // non-empty, so a whitespace-only color passes this check.
            if (string.IsNullOrWhiteSpace(cargo.Name) || string.IsNullOrEmpty(cargo.ColorCode))
            {
                throw new ValidationException(WinTid.CantSaveInvalidShiftType);
            }
            // These checks run before any transaction is used, so invalid input fails without
            // touching the database.
            ThrowIfShiftTypeIsMissingDepartmentsToPublishTo(cargo);
            
            TransactionWrapper(
                transaction,
                t =>
                {
                    // When the license's Produksjon flag is false, Job is cleared on the incoming
                    // cargo before it is stored, and this also changes the caller's object.
                    if (!_sikkerhetService.HentLisens(t).Produksjon)
                    {
                        cargo.Job = null;
                    }

                    ThrowIfShiftTypeHasInvalidLocationId(cargo, t);
                    // Uses the same transaction, so the name-uniqueness checks in AddShiftType and
                    // UpdateShiftType see this location's rows as this transaction sees them.
                    var existingShiftTypes = ListShiftTypesByLocationId(cargo.LocationId, t);

                    if (cargo.IsNew)
                    {
                        AddShiftType(existingShiftTypes, cargo, t);
                    }
                    else
                    {
                        UpdateShiftType(existingShiftTypes, cargo, t);
                    }
                });
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void DeleteShiftType(int id) => DeleteShiftType(id, null);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void DeleteShiftType(int id, ITransactionHelper transaction) =>
            TransactionWrapper(
                transaction,
                t =>
                {
                    // Delete passes null as the scheme id, so the overview/scheme check inside
                    // IsShiftTypeInUse also runs here and can throw its own validation exception
                    // before the usage check.
                    if (IsShiftTypeInUse(id,null, t))
                    {
                        throw new ValidationException("Cant delete the shift type as it is in use")
                        {
                            ResourceName = "CannotDeleteInUseSetup"
                        };
                    }
                    // The row is read before it is deleted so the audit log can record what was
                    // removed; null is passed as the modified side.
                    var shiftType = GetShiftTypesCargo(id, t);
                    _shiftTypesSql.DeleteShiftType(id, t);
                    SaveShiftTypeAuditLogChanges(shiftType, null, t);
                });

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public List<ShiftTypeSchemeCargo> ListShiftTypeSchemes(List<int> schemeIds) => ListShiftTypeSchemes(schemeIds, null);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<ShiftTypeSchemeCargo> ListShiftTypeSchemes(List<int> schemeIds, ITransactionHelper transaction) =>
            TransactionWrapper(
            transaction,
            t =>
            {
                // Turns each scheme with working hours into a small summary that shift-type
                // screens attach to each shift type.
                var shiftTypeSchemes =
                    _beregningskjemaService
                        .ListSchemeWithWorkingHoursById(schemeIds, t)
                        .Select(scheme =>
                        {
                            // The start comes from the first working-hours zone and the end from
                            // the last zone, so the span covers the scheme's whole list of zones.
                            // An empty zone list gives null times and days.
                            var firstWorkingHourZone = scheme.WorkingHoursZones.FirstOrDefault();
                            var lastWorkingHourZone = scheme.WorkingHoursZones.LastOrDefault();
                            return new ShiftTypeSchemeCargo
                            {
                                SchemeId = scheme.SchemeId,
                                SchemeName = scheme.SchemeName,
                                StartTime = firstWorkingHourZone?.StartTime,
                                EndTime = lastWorkingHourZone?.EndTime,
                                StartDay = firstWorkingHourZone?.StartDay,
                                EndDay = lastWorkingHourZone?.EndDay,
                                WorkHours = scheme.WorkHours
                            };
                        });
                return shiftTypeSchemes.ToList();
            });

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsShiftTypeInUse(int id, int? schemeId) => IsShiftTypeInUse(id, schemeId, null);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal bool IsShiftTypeInUse(int id, int? schemeId, ITransactionHelper transaction) =>
            TransactionWrapper(transaction, 
                t =>
                {
                    // This guard throws instead of returning false, so callers get a validation
                    // error when the scheme change is blocked, even if the usage check would have
                    // passed.
                    ThrowIfShiftTypeInUseByOverviewAndChangingScheme(id, schemeId, t);
                    return _shiftTypesSql.IsShiftTypeInUse(id, t);
                });

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void ThrowIfShiftTypeInUseByOverviewAndChangingScheme(int id, int? schemeId, ITransactionHelper t)
        {
            // The SQL layer decides both whether the shift type is used by an overview and whether
            // the given schemeId differs from the stored one.
            if (_shiftTypesSql.IsShiftTypeInUseByOverviewAndSchemeChanged(id, schemeId, t))
            {
                throw new ValidationException("Cant change scheme on a shift type that is in use by overview")
                {
                    ResourceName = "CantChangeSchemeOnShiftTypeInUseInOverview"
                };
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void ThrowIfShiftTypeHasInvalidLocationId(ShiftTypeCargo cargo, ITransactionHelper t)
        {
            // A missing location raises a validation error here instead of a failure later in the
            // insert or update.
            var location = _locationService.GetLocationById(cargo.LocationId, t);
            if (location == null)
            {
                throw new ValidationException(WinTid.LocationDoesntExist);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void ThrowIfShiftTypeIsMissingDepartmentsToPublishTo(ShiftTypeCargo cargo)
        {
            // Handles both a null list and an empty list, so every saved shift type must have at
            // least one department to publish to.
            if (cargo.DepartmentsToPublishTo.IsNullOrEmpty())
            {
                throw new ValidationException(WinTid.ShiftTypeDepartmentToPublishToRequired)
                {
                    ResourceName = nameof(WinTid.ShiftTypeDepartmentToPublishToRequired)
                };
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void UpdateShiftType(IEnumerable<ShiftTypeCargo> existingShiftTypes, ShiftTypeCargo cargo, ITransactionHelper t)
        {
            // The shift type's own row is excluded, so renaming "Night" to "night" on the same id
            // is allowed, while taking another row's name in any letter case is rejected.
            if (existingShiftTypes.Any(st => st.Name.Equals(cargo.Name, StringComparison.OrdinalIgnoreCase)
                                             && st.Id != cargo.Id))
            {
                throw new ValidationException(WinTid.NameAlreadyInUse);
            }

            // Runs before any write, so a blocked scheme change leaves skills, departments and the
            // row itself untouched.
            ThrowIfShiftTypeInUseByOverviewAndChangingScheme(cargo.Id, cargo.SchemeId, t);

            // The stored state is captured before the update so the audit log can compare old and
            // new values.
            var original = GetShiftTypesCargo(cargo.Id, t);
            _shiftTypesSql.UpdateShiftType(cargo, t);
            UpdateShiftTypeSkills(cargo, t);
            UpdateShiftTypeDepartmentsToPublishTo(cargo, t);

            SaveShiftTypeAuditLogChanges(original, cargo, t);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void UpdateShiftTypeSkills(ShiftTypeCargo cargo, ITransactionHelper t)
        {
            // A null or empty skill list removes every stored skill without reading them first.
            if (cargo.Skills.IsNullOrEmpty())
            {
                _shiftTypesSql.DeleteAllSkillsForShiftType(cargo.Id, t);
                return;
            }

            var existingShiftTypeSkills = _shiftTypesSql.GetShiftTypeSkills(cargo.Id, t);
            
            // Skills are matched on the pair (SkillSetId, SkillId). For example, stored
            // {(1,2),(1,3)} and incoming {(1,3),(2,1)} give insert [(2,1)] and delete [(1,2)]; a
            // pair present on both sides is left as stored.
            var skillsToInsert = cargo.Skills.Where(c => existingShiftTypeSkills.All(ec => ec.SkillSetId != c.SkillSetId || ec.SkillId != c.SkillId)).ToList();
            var skillsToDelete = existingShiftTypeSkills.Where(c => cargo.Skills.All(ec => ec.SkillSetId != c.SkillSetId || ec.SkillId != c.SkillId)).ToList();

            // Deletes run before inserts, and each SQL call is skipped when its list is empty.
            if (skillsToDelete.Count > 0)
            {
                _shiftTypesSql.DeleteSkillsForShiftType(skillsToDelete, cargo.Id, t);
            }

            if (skillsToInsert.Count > 0)
            {
                _shiftTypesSql.InsertShiftTypeSkill(skillsToInsert, cargo.Id, t);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void UpdateShiftTypeDepartmentsToPublishTo(ShiftTypeCargo cargo, ITransactionHelper t)
        {
            // Same diff pattern as skills, but departments are plain ids compared with Contains.
            if (cargo.DepartmentsToPublishTo.IsNullOrEmpty())
            {
                _shiftTypesSql.DeleteAllDepartmentsToPublishToForShiftType(cargo.Id, t);
                return;
            }

            var existingShiftTypeDepartmentsToPublishTo = _shiftTypesSql.GetShiftTypeDepartmentsToPublishTo(cargo.Id, t);

            // For example, stored [10, 11] and incoming [11, 12] give insert [12] and delete [10].
            var departmentsToInsert = cargo.DepartmentsToPublishTo.Where(c => !existingShiftTypeDepartmentsToPublishTo.Contains(c)).ToList();
            var departmentsToDelete = existingShiftTypeDepartmentsToPublishTo.Where(c => !cargo.DepartmentsToPublishTo.Contains(c)).ToList();

            if (departmentsToDelete.Count > 0)
            {
                _shiftTypesSql.DeleteShiftTypeDepartmentsToPublishTo(departmentsToDelete, cargo.Id, t);
            }

            if (departmentsToInsert.Count > 0)
            {
                AddDepartmentsToPublishTo(departmentsToInsert, cargo.Id, t);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void AddShiftType(IEnumerable<ShiftTypeCargo> existingShiftTypes, ShiftTypeCargo cargo, ITransactionHelper t)
        {
            // Every existing row counts here, because a new shift type has no id of its own to
            // exclude.
            if (existingShiftTypes.Any(st => st.Name.Equals(cargo.Name, StringComparison.OrdinalIgnoreCase)))
            {
                throw new ValidationException(WinTid.NameAlreadyInUse);
            }

            // The id returned by the insert is used to link skills and departments to the new row.
            var id = _shiftTypesSql.AddShiftType(cargo, t);

            _shiftTypesSql.InsertShiftTypeSkill(cargo.Skills, id, t);
            AddDepartmentsToPublishTo(cargo.DepartmentsToPublishTo, id, t);
            // Id must be set before the audit step, because CreateShiftTypeAuditLogs uses
            // modified.Id to read the new row back.
            cargo.Id = id;

            // A null original marks this as a creation for the audit comparison.
            SaveShiftTypeAuditLogChanges(null, cargo, t);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void AddDepartmentsToPublishTo(List<int> departmentsToPublishTo, int shiftTypeId, ITransactionHelper t) =>
            _shiftTypesSql.AddShiftTypeDepartmentsToPublishTo(departmentsToPublishTo, shiftTypeId, t);

        #region AuditLog
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void SaveShiftTypeAuditLogChanges(ShiftTypeCargo original, ShiftTypeCargo modified, ITransactionHelper transaction)
        {
            // This flag decides whether the audit log shows departments by their alphanumeric code
            // or by their numeric id. It is passed both to the main log objects and to the
            // department diff.
            var isDepartmentIdAlpha = new GrunndataService().IsDepartmentIdAlphaNumeric(transaction);
            // For a creation the original log is null, and for a deletion the modified log is
            // null. Only updates have both sides.
            var (stLogOriginal, stLogModified) = CreateShiftTypeAuditLogs(original, modified, isDepartmentIdAlpha, transaction);

            var shiftTypeSkillChangesData = GetAuditLogDataForShiftTypeSkills(original, modified);
            var departmentsToPublishChangesData = GetAuditLogDataForDepartmentsToPublish(original, modified, isDepartmentIdAlpha, transaction);

            // The skill and department diffs are added as extra data maps, and Name and Color are
            // given as keys to always include in the comparison.
            var objectChangeOptions = new AuditObjectChangeOptions(AuditEventType.ShiftTypeCreated, AuditEventType.ShiftTypeChanged, AuditEventType.ShiftTypeDeleted)
            {
                DataMapsToAdd = new List<Dictionary<AuditLogDataKey, List<AuditLogCargoData>>> { shiftTypeSkillChangesData, departmentsToPublishChangesData },
                AuditKeysToAlwaysInclude = new List<AuditLogDataKey>
                {
                    AuditLogDataKey.Name,
                    AuditLogDataKey.Color
                }
            };

            var result = stLogOriginal.GetAuditChanges(stLogModified, objectChangeOptions);

            // When nothing differs, no entry is written; this includes an update that sends back
            // the stored values.
            if (!result.HasChanges)
            {
                return;
            }

            var audService = new AuditLogService();
            // Entries are attributed to the internal scheduler identity, not to a user.
            var auditCargo = AuditLogService.CreateAuditLogEntry(AuditIdentity.InternalSystemIdentity(InternalSystemEnum.WinTidScheduler), result);
            audService.SaveNewLogEntry(auditCargo, transaction);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static Dictionary<AuditLogDataKey, List<AuditLogCargoData>> GetAuditLogDataForShiftTypeSkills(ShiftTypeCargo original, ShiftTypeCargo modified)
        {
            // A missing side, such as the original on creation or the modified on deletion,
            // becomes an empty list so the list comparison always gets two lists.
            var originalSkills = original?.Skills ?? new List<ShiftTypeSkillCargo>();
            var modifiedSkills = modified?.Skills ?? new List<ShiftTypeSkillCargo>();

            var listChangeOptions = new AuditListChangeOptions(AuditLogDataKey.SkillUpdated, AuditLogDataKey.SkillAdded, AuditLogDataKey.SkillDeleted);
            // The skill diff compares the in-memory cargo skills and does not read them back from
            // the database.
            return originalSkills.GetAuditChangesForList(modifiedSkills, listChangeOptions);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static Dictionary<AuditLogDataKey, List<AuditLogCargoData>> GetAuditLogDataForDepartmentsToPublish(ShiftTypeCargo original, ShiftTypeCargo modified, bool isDepartmentIdAlpha, ITransactionHelper transaction)
        {
            var originalDepartments = original?.DepartmentsToPublishTo ?? new List<int>();
            var modifiedDepartments = modified?.DepartmentsToPublishTo ?? new List<int>();

            List<string> originalDepartmentsOutput;
            List<string> modifiedDepartmentsOutput;

            if (isDepartmentIdAlpha)
            {
                var eService = new EnhetService();
                // One lookup covers the union of old and new ids, and both sides then resolve
                // their codes from that single result.
                var allChangedDepartments = eService.ListDepartmentNameNrAlfa(transaction, originalDepartments.Concat(modifiedDepartments).ToList());
                // Each id is expected to be in the lookup result, because Find returns null for an
                // unknown id and the property read on it would then fail.
                originalDepartmentsOutput = originalDepartments.Select(depId => allChangedDepartments.Find(cd => cd.DepartmentId == depId).DepartmentAlphaNumeric).ToList();
                modifiedDepartmentsOutput = modifiedDepartments.Select(depId => allChangedDepartments.Find(cd => cd.DepartmentId == depId).DepartmentAlphaNumeric).ToList();
            }
            else
            {
                // Numeric mode just turns each id into text, so 10 becomes "10".
                originalDepartmentsOutput = originalDepartments.Select(depId => depId.ToString()).ToList();
                modifiedDepartmentsOutput = modifiedDepartments.Select(depId => depId.ToString()).ToList();
            }

            return originalDepartmentsOutput.GetAuditChanges(AuditLogDataKey.DepartmentToPublishToChanged, modifiedDepartmentsOutput);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private (ShiftTypeAuditLogCargo original, ShiftTypeAuditLogCargo modified) CreateShiftTypeAuditLogs(ShiftTypeCargo original, ShiftTypeCargo modified, bool isDepartmentIdAlpha, ITransactionHelper transaction)
        {
            ShiftTypeCargo currentShiftTypeRegistration = null;

            if (modified != null)
            {
                // The modified side is read back from the database after the write, not taken from
                // the in-memory cargo, so the log shows what was actually stored.
                currentShiftTypeRegistration = GetShiftTypesCargo(modified.Id, transaction);
            }

            // On deletion the modified side is null, so the location comes from the original. On
            // creation the original is null, so it comes from the row that was read back.
            var locationId = original != null ? original.LocationId : currentShiftTypeRegistration.LocationId;
            var locationCargo = _locationService.GetLocationById(locationId, transaction);
            var (originalSchemeName, modifiedSchemeName) = GetShiftTypeSchemeNamesForAuditLog(original?.SchemeId, modified?.SchemeId, transaction);
            var stLogOriginal = PopulateShiftTypeAuditLogCargo(original, locationCargo, isDepartmentIdAlpha, originalSchemeName);
            var stLogModified = PopulateShiftTypeAuditLogCargo(currentShiftTypeRegistration, locationCargo, isDepartmentIdAlpha, modifiedSchemeName);

            return (stLogOriginal, stLogModified);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private (string, string) GetShiftTypeSchemeNamesForAuditLog(int? originalSchemeId, int? modifiedSchemeId, ITransactionHelper t)
        {
            // Both names start as empty strings, which is what is returned when neither side has a
            // scheme.
            var originalSchemeName = "";
            var modifiedSchemeName = "";
            if (!originalSchemeId.HasValue && !modifiedSchemeId.HasValue)
            {
                return (originalSchemeName, modifiedSchemeName);
            }

            var skjemaNrList = new List<int>();
            if (originalSchemeId.HasValue)
            {
                skjemaNrList.Add(originalSchemeId.Value);
            } 
            // When the scheme did not change, its id is added only once, and both names are then
            // resolved from the same record.
            if (modifiedSchemeId.HasValue && modifiedSchemeId != originalSchemeId)
            {
                skjemaNrList.Add(modifiedSchemeId.Value);
            }
            // One lookup serves both sides.
            var skjemaNrCargoList = _beregningskjemaService.GetBeregningsskjemaCargoesBySkjemaNr(skjemaNrList, t);

            if (originalSchemeId.HasValue)
            {
                // A scheme id that the lookup does not return gives a null name here, not an empty
                // string.
                originalSchemeName = skjemaNrCargoList.FirstOrDefault(scheme => scheme.SkjemaNr == originalSchemeId)?.SkjemaNavn;
            }
            if (modifiedSchemeId.HasValue)
            {
                modifiedSchemeName = skjemaNrCargoList.FirstOrDefault(scheme => scheme.SkjemaNr == modifiedSchemeId)?.SkjemaNavn;
            }

            return (originalSchemeName, modifiedSchemeName);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static ShiftTypeAuditLogCargo PopulateShiftTypeAuditLogCargo(ShiftTypeCargo stCargo, LocationCargo locationCargo, bool isDepartmentIdAlpha, string schemeName)
        {
            // A null side, such as the original on creation or the modified on deletion, is passed
            // on as null so the comparison can tell creation and deletion apart from an update.
            if (stCargo == null)
            {
                return null;
            }

            return new ShiftTypeAuditLogCargo(stCargo, locationCargo, isDepartmentIdAlpha, schemeName);
        }
        #endregion
    }
}
