/*
 * Manages shift plans, which are repeating cycles of day rows carrying mustering and production
 * scheme numbers. It also manages the assignment of those plans to positions, and generates
 * per-day deviation calendar rows from the assignments. Saving a plan or an assignment validates
 * first, writes through ShiftPlanSqlDb inside one transaction and records audit diffs; assignment
 * saves also clear the days generated earlier and then regenerate them through
 * GenerateShiftPlansData. Generation loads every lookup it needs into one ShiftPlanGenerationMap,
 * builds rows in parallel, then writes updates in groups and inserts in batches while raising
 * progress events. Most public methods forward to an internal overload that takes an
 * ITransactionHelper, so callers can chain these steps in one transaction; an overload given null
 * owns its transaction, aborting it on failure and finalizing it at the end.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using log4net;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.DataMonitor;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Kalender;
using Calmeria.Cargo.ShiftPlan;
using Calmeria.Cargo.Shared;
using Calmeria.DataAccess;
using Calmeria.DataAccess.ShiftPlan;
using Calmeria.Resources;
using Calmeria.Service.AML;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Beregning;
using Calmeria.Service.DataMonitor;
using Calmeria.Service.Grunndata;
using Calmeria.Service.ShiftService;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.Service.ShiftPlan
{
    public class ShiftPlanService : AbstractService
    {
        /// <summary>
        /// Only the audit log service is assigned here; the other collaborators come from their
        /// field initializers, so each ShiftPlanService instance holds its own set of SQL and
        /// service helpers.
        /// </summary>
        public ShiftPlanService()
        {
            _log.TraceEntry();

            _log.TraceExit();
            _auditLogService = new AuditLogService();
        }
        private static readonly ITraceLog _log = LogHelper.GetTraceLogger(typeof(ShiftPlanService));
        // The cargo's "no value" for numeric keys (CycleDay schemes, plan numbers), int.MinValue
        private const int NUMERIC_KEY_NOT_SET_VALUE = PublicConstants.INT_MINVALUE_FOR_WINTID;
        private readonly AuditLogService _auditLogService;
        private readonly ShiftPlanSqlDb _shiftPlanSql = new ShiftPlanSqlDb();
        private readonly AnsattSqlDB _ansattSqlDb = new AnsattSqlDB();
        /// <summary>
        /// Used by generation to read the existing deviation calendars for the chosen positions and
        /// to write the rows that generation updates or inserts.
        /// </summary>
        private readonly AnsattTilordningService _ats = new AnsattTilordningService();
        private readonly SikkerhetService _securityService = new SikkerhetService();
        private readonly GrunndataService _baseDataService = new GrunndataService();
        private readonly BeregningskjemaService _calculationSchemeService = new BeregningskjemaService();
        /// <summary>
        /// Used only by ValidateShiftPlanAgainstAMLRules, which hands it a copy of a plan's cycle
        /// rows together with the plan's AmlSetupId.
        /// </summary>
        private readonly CycleAMLValidator _cycleAMLValidator = new CycleAMLValidator();

        /// <summary>
        /// Returns the ids the SQL layer reports for the plan as a HashSet, so duplicate ids
        /// collapse; this overload runs without a caller transaction.
        /// </summary>
        public HashSet<long> ListPositionIdsUsingShiftPlan(int shiftPlanId)
        {
            return ListPositionIdsUsingShiftPlan(shiftPlanId, null);
        }

        /// <summary>
        /// Transaction handling is delegated to DataHelper.TransactionWrapper here, rather than
        /// written out as the try/catch/finally block most other overloads in this class use.
        /// </summary>
        [Log]
        internal HashSet<long> ListPositionIdsUsingShiftPlan(int shiftPlanId, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t => _shiftPlanSql.ListPositionIdsUsingShiftPlan(shiftPlanId, t));
        }

        public void SaveShiftPlanCycleHours(int shiftPlanNr, CycleWorkHours cycleHours)
        {
            SaveShiftPlanCycleHours(shiftPlanNr, cycleHours, null);
        }
        /// <summary>
        /// Replaces the stored cycle hours rather than merging with them: the old hours are deleted
        /// first, and new ones are written only when cycleHours is non-null, so passing null clears
        /// them. Validation runs before the delete, so a rejected plan number or invalid hours
        /// leaves the stored data untouched.
        /// </summary>
        internal void SaveShiftPlanCycleHours(int shiftPlanNr, CycleWorkHours cycleHours, ITransactionHelper transaction)
        {
            _log.TraceEntry(shiftPlanNr, cycleHours, transaction);

            // When transaction is null this method owns t: the catch aborts it and the finally
            // finalizes it. With a caller's transaction both steps are left to the caller, so an
            // exception here propagates and the caller decides what happens to its earlier writes.
            // The same pattern repeats in the other internal overloads below.
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                ValidateCycleWorkHours(shiftPlanNr, cycleHours);
                _shiftPlanSql.DeleteShiftPlanCycleHours(shiftPlanNr, t);

                if (cycleHours != null)
                {
                    _shiftPlanSql.SaveShiftPlanCycleHours(shiftPlanNr, cycleHours, t);
                }
                _log.TraceExit(cycleHours);
            }
            catch (Exception exc)
            {
                _log.TraceCatch(exc);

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
        /// Rejects -1 and the not-set marker because cycle hours are stored under a plan number
        /// that must already exist. For that reason SaveNewShiftPlanWithRows inserts the plan and
        /// copies the new number into the cargo before it saves the hours. Null hours pass, so that
        /// a save can clear them.
        /// </summary>
        private void ValidateCycleWorkHours(int shiftPlanNr, CycleWorkHours cycleHours)
        {
            if (shiftPlanNr == -1 || shiftPlanNr == NUMERIC_KEY_NOT_SET_VALUE)
                throw new ValidationException("Can only save cycle work hours for a calendar id that exists");

            if (cycleHours != null)
                cycleHours.Validate();
        }

        public GeneriskIdOgCargoListe<int, ShiftPlanCargo> GetAllShiftPlans(bool filteredOnActive = false)
        {
            return GetAllShiftPlans(filteredOnActive, null);
        }

        /// <summary>
        /// filteredOnActive goes straight to the SQL layer. The result is keyed by int, and
        /// JoinInUseWithShiftPlans looks its entries up by plan number.
        /// </summary>
        internal GeneriskIdOgCargoListe<int, ShiftPlanCargo> GetAllShiftPlans(bool filteredOnActive, ITransactionHelper transaction)
        {
            _log.TraceEntry(filteredOnActive, transaction);

            var t = DataHelper.GetTransactionObject(transaction);
            GeneriskIdOgCargoListe<int, ShiftPlanCargo> retVal;
            try
            {
                retVal = _shiftPlanSql.GetAllShiftPlans(filteredOnActive, t);
            }
            catch (Exception exc)
            {
                _log.TraceCatch("Error occurred while retrieving data.", exc);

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
            _log.TraceExit(retVal);

            return retVal;
        }


        public ShiftPlanCargo GetShiftPlanWithCycleHours(int shiftPlanNr)
        {
            return GetShiftPlanWithCycleHours(shiftPlanNr, null);
        }

        /// <summary>
        /// Loads the plan header and its cycle hours in two reads on the same transaction.
        /// ShiftPlanRows are not filled here, so callers that need them
        /// (GetShiftplanCargoAuditable, GetShiftPlansMapFromSetup) add them with GetShiftPlanRows
        /// afterwards.
        /// </summary>
        internal ShiftPlanCargo GetShiftPlanWithCycleHours(int shiftPlanNr, ITransactionHelper transaction)
        {
            _log.TraceEntry(shiftPlanNr, transaction);

            ShiftPlanCargo retVal;
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                retVal = _shiftPlanSql.GetShiftPlan(shiftPlanNr, t);
                retVal.CycleHours = _shiftPlanSql.GetShifPlanCycleHours(shiftPlanNr, t);
            }
            catch (Exception exc)
            {
                _log.TraceCatch("Error occurred while retrieving data " + shiftPlanNr, exc);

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
            _log.TraceExit(retVal);
            return retVal;
        }

        public ShiftPlanCargo GetShiftPlanByAmlSetup(int amlId)
        {
            return GetShiftPlanByAmlSetup(amlId, null);
        }

        /// <summary>
        /// Looks the plan up by its AML setup id instead of by plan number; the cargo comes
        /// straight from the SQL layer, without cycle hours or rows added here.
        /// </summary>
        internal ShiftPlanCargo GetShiftPlanByAmlSetup(int amlId, ITransactionHelper transaction)
        {
            _log.TraceEntry(amlId, transaction);

            ShiftPlanCargo retVal;
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                retVal = _shiftPlanSql.GetShiftPlanByAmlSetup(amlId, t);
            }
            catch (Exception exc)
            {
                _log.TraceCatch("Error occurred while retrieving data " + amlId, exc);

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
            _log.TraceExit(retVal);
            return retVal;
        }

        public List<CycleDay> GetShiftPlanRows(int shiftPlanNr)
        {
            return GetShiftPlanRows(shiftPlanNr, null);
        }

        /// <summary>
        /// The order of the returned rows matters. Generation finds only the first day by DayNr and
        /// then steps through the list by position, so the walk follows the cycle only when these
        /// rows come back ordered by DayNr.
        /// </summary>
        internal List<CycleDay> GetShiftPlanRows(int shiftPlanNr, ITransactionHelper transaction)
        {
            _log.TraceEntry(shiftPlanNr, transaction);

            var t = DataHelper.GetTransactionObject(transaction);
            List<CycleDay> retVal;
            try
            {
                retVal = _shiftPlanSql.GetShiftPlanRows(shiftPlanNr, t);
            }
            catch (Exception exc)
            {
                _log.TraceCatch("Error occurred while retrieving data.", exc);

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
            _log.TraceExit(retVal);

            return retVal;
        }

        /// <summary>
        /// Handles both new and existing plans, despite the name of the method it calls:
        /// SaveNewShiftPlanWithRows branches on IsNew and returns the plan number, which is newly
        /// assigned for inserts.
        /// </summary>
        public int SaveShiftPlan(ShiftPlanCargo shiftPlan)
        {
            return SaveNewShiftPlanWithRows(shiftPlan, null);
        }

        public void ValidateShiftPlan(ShiftPlanCargo shiftPlan)
        {
            ValidateShiftPlan(shiftPlan, null);
        }

        /// <summary>
        /// Besides throwing ValidationException on bad input, this normalizes the cargo in place.
        /// Production schemes are overwritten when the licence lacks Produksjon, and the holiday
        /// ids and the holiday flag are made consistent with each other. Callers that save
        /// afterwards therefore persist the normalized values, not the submitted ones.
        /// </summary>
        internal void ValidateShiftPlan(ShiftPlanCargo shiftPlan, ITransactionHelper transaction)
        {
            _log.TraceEntry(shiftPlan, transaction);

            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                var newName = shiftPlan.ShiftPlanName;
                // Names must be 1 to 80 characters long; null and empty names are rejected by the
                // same check.
                if (string.IsNullOrEmpty(newName) || newName.Length > 80)
                    throw new ValidationException(WinTid.ShiftPlanNameMustBeBetween);

                // The uniqueness check compares upper-cased names and skips the plan's own number.
                // Renaming a plan to a different casing of its own name passes, while a new plan
                // named "Night" clashes with an existing "NIGHT".
                foreach (var sm in GetAllShiftPlans(false, t))
                {
                    if (sm.ShiftPlanNr != shiftPlan.ShiftPlanNr && sm.ShiftPlanName.ToUpper() == shiftPlan.ShiftPlanName.ToUpper())
                        throw new ValidationException(WinTid.WinTid_ShiftPlan_NameInUse);
                }
                // Row checks run before the licence-based overwrite below, so they see the
                // production schemes as submitted.
                ValidateShiftPlanRows(shiftPlan);

                var licence = new SikkerhetService().HentLisens(t);
                if (!licence.Produksjon) //If no production we need to set production scheme to min int value, no nulls in database. 
                    shiftPlan.ShiftPlanRows.ForEach(shiftPlanRow => shiftPlanRow.ProductionScheme = NUMERIC_KEY_NOT_SET_VALUE);

                //If holiday not allowed, we set the holiday scheme to nothing
                if (!shiftPlan.IsPublicHolidayAllowed)
                {
                    shiftPlan.PublicHolidayId = -1;
                    shiftPlan.PublicHolidayShiftId = -1;
                }

                //try to correct incorrect data
                if (shiftPlan.PublicHolidayId == -1 && shiftPlan.PublicHolidayShiftId == -1)
                {
                    // Runs after the reset above, so a plan with holidays disallowed ends with
                    // both ids at -1 and the flag false. A plan that allows holidays but has both
                    // ids at -1 is switched off here as well.
                    shiftPlan.IsPublicHolidayAllowed = false;
                }

            }
            catch (Exception exc)
            {
                _log.TraceCatch("Error occurred while retrieving data.", exc);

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
            _log.TraceExit();
        }

        private void ValidateShiftPlanRows(ShiftPlanCargo cargo)
        {
            // NumberOfWeeks must equal the number of distinct WeekNr values among the rows. With
            // no rows that count is 0, so an empty plan passes only when NumberOfWeeks is 0, and
            // it then skips the row checks below.
            var numberOfWeeks = cargo.ShiftPlanRows.Select(x => x.WeekNr).Distinct().Count();
            if (cargo.NumberOfWeeks != numberOfWeeks)
                throw new ValidationException("Shift plan number of weeks does not match number of weeks in cycle");

            if (cargo.ShiftPlanRows.IsNullOrEmpty() == false)
            {
                // ALL schemas have to be set
                bool missingSchemaCondition =
                    cargo.ShiftPlanRows.Any(
                        shiftPlanRow =>
                        shiftPlanRow.MusteringScheme == -999 ||
                        shiftPlanRow.MusteringScheme == NUMERIC_KEY_NOT_SET_VALUE);

                // Any row whose mustering scheme is -999 or the not-set marker counts as missing.
                // Production schemes are not checked here, because ValidateShiftPlan may overwrite
                // them afterwards.
                if (missingSchemaCondition)
                    throw new ValidationException(WinTid.WinTid_ShiftPlan_MissingSchema);

                //Checks that the day number is unique, and that 
                // the number of numbers of days are as many as required, if the number of weeks are supplied.
                // If it is not multiples of 7, then we know there are gaps in the days.
                bool incorrectDayNumbers = cargo.ShiftPlanRows.GroupBy(x => x.DayNr).Any(x => x.Count() > 1);
                
                // Example: weeks holding 7 rows and 14 rows both pass, since each count is a
                // multiple of 7, while a week holding 6 rows fails.
                bool incorrectWeekNrAmountOfDays = cargo.ShiftPlanRows.GroupBy(x => x.WeekNr).Any(x => x.Count() % 7 != 0);

                // Day numbers must be positive and set. Together with the uniqueness check, a
                // 14-row two-week plan with DayNr 1 to 14 passes, while a repeated DayNr 3 or a
                // DayNr 0 rejects the whole plan.
                bool incorrectDayNumberValues = cargo.ShiftPlanRows.Select(x => x.DayNr).Any(dayNr => dayNr == NUMERIC_KEY_NOT_SET_VALUE || dayNr <= 0);

                if (incorrectDayNumbers || incorrectWeekNrAmountOfDays || incorrectDayNumberValues)
                    throw new ValidationException("Shift plan has incorrect day numbers or an incorrect amount of days in it");
            }
        }

        /// <summary>
        /// Reads the stored plan, its cycle hours and its rows, so SaveNewShiftPlanWithRows can
        /// diff them against the incoming cargo. It has to run before the update is written, or the
        /// diff would compare the new data with itself.
        /// </summary>
        internal ShiftplanCargoAuditable GetShiftplanCargoAuditable(int shiftplanId, ITransactionHelper t)
        {
            var shiftplan = GetShiftPlanWithCycleHours(shiftplanId, t);
            shiftplan.ShiftPlanRows = GetShiftPlanRows(shiftplanId, t);

            return ShiftplanCargoAuditable.FromCargo(shiftplan);
        }

        /// <summary>
        /// Builds one audit entry from an object diff of the plan, with the row-level list diff
        /// attached as an extra data map. Callers pass a null original for a newly inserted plan
        /// and a null update for a deletion. Null row lists are replaced by empty lists, so the
        /// list diff always gets two lists to compare.
        /// </summary>
        private void SaveAuditLogChanges(ShiftplanCargoAuditable originalShiftplan, ShiftplanCargoAuditable updatedShiftplan, ITransactionHelper t)
        {
            var auditListChangeOptions = new AuditListChangeOptions(
                AuditLogDataKey.CycleDayUpdated,
                AuditLogDataKey.CycleDayCreated,
                AuditLogDataKey.CycleDayDeleted)
            {
                AuditKeysToAlwaysInclude = new List<AuditLogDataKey> {AuditLogDataKey.WeekNr, AuditLogDataKey.NumberOfWeeks}
            };

            // Row changes always carry the week number and the number of weeks, so a row entry in
            // the log can be placed in its week even when only a scheme changed.
            var changesForList =
                AuditChangeExtensions.GetAuditChangesForList(originalShiftplan?.ShiftPlanRows ?? new List<CycleDay>(),
                                                             updatedShiftplan?.ShiftPlanRows ?? new List<CycleDay>(), auditListChangeOptions);

            var changeOptions = new AuditObjectChangeOptions(
                AuditEventType.ShiftPlanCreated, AuditEventType.ShiftPlanChanged, AuditEventType.ShiftPlanDeleted)
            {
                DataMapsToAdd = new List<Dictionary<AuditLogDataKey, List<AuditLogCargoData>>> { changesForList },
                AuditKeysToAlwaysInclude = new List<AuditLogDataKey>() { AuditLogDataKey.Name, AuditLogDataKey.IsPublicHolidayAllowed }
            };

            var auditChangeResult = AuditChangeExtensions.GetAuditChanges(originalShiftplan, updatedShiftplan, changeOptions);

            // When the diff finds nothing, no entry is written, so re-saving an unchanged plan
            // leaves the log untouched.
            if (!auditChangeResult.HasChanges) return;

            var auditLogService = new AuditLogService();

            // The entry is attributed to the internal system identity, not to a position or a
            // user.
            var auditLogCargo = AuditLogService.CreateAuditLogEntry(AuditIdentity.InternalSystemIdentity(InternalSystemEnum.MinWinTid), auditChangeResult);

            auditLogService.SaveNewLogEntry(auditLogCargo, t);
        }

        /// <summary>
        /// Order matters here. Validation may rewrite the cargo, the stored version must be read
        /// before it is overwritten, and the cycle hours need a plan number that exists. Every step
        /// shares one transaction, so with no caller transaction a failure anywhere rolls back the
        /// plan, hours, rows and audit entry together.
        /// </summary>
        internal int SaveNewShiftPlanWithRows(ShiftPlanCargo shiftPlan, ITransactionHelper transaction)
        {
            _log.TraceEntry(shiftPlan, transaction);

            var t = DataHelper.GetTransactionObject(transaction);
            int shiftPlanNr = shiftPlan.ShiftPlanNr;
            try
            {
                // Runs first so that the audit snapshot taken next reflects the normalized values
                // that will actually be stored.
                ValidateShiftPlan(shiftPlan, t);

                var newShiftplanForAudit = ShiftplanCargoAuditable.FromCargo(shiftPlan);
                ShiftplanCargoAuditable originalShiftplanForAudit = null;

                // A new plan gets its number from the insert. The number is copied into both the
                // cargo and the audit snapshot, so the cycle-hours save, the row save and the log
                // entry all use it.
                if (shiftPlan.IsNew)
                {
                    shiftPlanNr = _shiftPlanSql.InsertShiftPlan(shiftPlan, t);
                    shiftPlan.ShiftPlanNr = shiftPlanNr;
                    newShiftplanForAudit.ShiftPlanId = shiftPlanNr;
                }
                else
                {
                    // The stored version is read before UpdateShiftPlan, so the audit diff
                    // compares the old plan with the new one.
                    originalShiftplanForAudit = GetShiftplanCargoAuditable(shiftPlanNr, t);
                    _shiftPlanSql.UpdateShiftPlan(shiftPlan, t);
                }

                // Both saves delete and then rewrite their data, so rows and cycle hours removed
                // from the cargo disappear from storage too.
                SaveShiftPlanCycleHours(shiftPlan.ShiftPlanNr, shiftPlan.CycleHours, t);
                SaveShiftPlanRows(shiftPlanNr, shiftPlan.ShiftPlanRows, t);

                SaveAuditLogChanges(originalShiftplanForAudit, newShiftplanForAudit, t);
            }
            catch (Exception exc)
            {
                _log.TraceCatch("Error occurred while retrieving data.", exc);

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

            _log.TraceExit();
            // Returns the existing number for updates and the number from the insert for new
            // plans.
            return shiftPlanNr;
        }

        public void SaveShiftPlanRows(int shiftPlanNr, List<CycleDay> cycleList)
        {
            SaveShiftPlanRows(shiftPlanNr, cycleList, null);
        }

        /// <summary>
        /// Replaces every row of the plan: the rows are deleted first and inserted only when the
        /// list has items, so a null or empty list leaves the plan with no rows. No row validation
        /// happens here; ValidateShiftPlanRows runs only through ValidateShiftPlan.
        /// </summary>
        internal void SaveShiftPlanRows(int shiftPlanNr, List<CycleDay> cycleList, ITransactionHelper transaction)
        {
            _log.TraceEntry(shiftPlanNr, cycleList, transaction);

            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                _shiftPlanSql.DeleteShiftPlanRows(shiftPlanNr, t);
                if (!cycleList.IsNullOrEmpty())
                {
                    _shiftPlanSql.InsertShiftPlanRows(shiftPlanNr, cycleList, t);
                }
            }
            catch (Exception exc)
            {
                if (transaction == null)
                {
                    t.Abort();
                }
                _log.TraceCatch(exc);

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            _log.TraceExit();
        }

        public void DeleteShiftPlan(ShiftPlanCargo shiftPlan)
        {
            DeleteShiftPlan(shiftPlan, null);
        }

        /// <summary>
        /// A cargo still marked IsNew has nothing stored, so the call does nothing. Otherwise the
        /// method refuses a plan that is in use. It then deletes the cycle hours and the rows
        /// before the plan itself, so no dependent data is left referring to a missing plan, and
        /// logs a delete entry.
        /// </summary>
        internal void DeleteShiftPlan(ShiftPlanCargo shiftPlan, ITransactionHelper transaction)
        {
            _log.TraceEntry(shiftPlan, transaction);

            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                if (shiftPlan.IsNew == false)
                {
                    if (CheckIfShiftPlanIsInUse(shiftPlan.ShiftPlanNr, t))
                        throw new ValidationException("ShiftPlan Is in use by employees") {ResourceName = "WinTid_ShiftPlan_IsInUse"};
                    _shiftPlanSql.DeleteShiftPlanCycleHours(shiftPlan.ShiftPlanNr, t);
                    _shiftPlanSql.DeleteShiftPlanRows(shiftPlan.ShiftPlanNr, t);
                    _shiftPlanSql.DeleteShiftPlan(shiftPlan.ShiftPlanNr, t);
                    
                    // The audit original carries only the id and the name, so the delete entry
                    // identifies the plan without listing its rows.
                    var originalShiftplanForAudit = new ShiftplanCargoAuditable
                                                    {
                                                        ShiftPlanId = shiftPlan.ShiftPlanNr,
                                                        Name = shiftPlan.ShiftPlanName
                                                    };

                    SaveAuditLogChanges(originalShiftplanForAudit, null, t);
                }
            }
            catch (Exception exc)
            {
                _log.TraceCatch("Error occurred while retrieving data.", exc);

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

            _log.TraceExit();
        }

        public bool CheckIfShiftPlanIsInUse(int shiftPlanNr)
        {
            return CheckIfShiftPlanIsInUse(shiftPlanNr, null);
        }

        /// <summary>
        /// True when the SQL layer reports the plan as in use. DeleteShiftPlan passes its own
        /// transaction, so the check and the deletes that follow see the same state.
        /// </summary>
        internal bool CheckIfShiftPlanIsInUse(int shiftPlanNr, ITransactionHelper transaction)
        {
            _log.TraceEntry(shiftPlanNr, transaction);

            var t = DataHelper.GetTransactionObject(transaction);
            bool retVal = false;

            try
            {
                retVal = _shiftPlanSql.CheckIfShiftPlanIsInUse(shiftPlanNr, t);
            }
            catch (Exception exc)
            {
                _log.TraceCatch("Error occurred while retrieving data.", exc);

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

            _log.TraceExit(retVal);
            return retVal;
        }

        public List<int> GetInUseShiftPlanList()
        {
            return GetInUseShiftPlanList(null);
        }

        /// <summary>
        /// Returns the numbers of the plans in use, in the form JoinInUseWithShiftPlans takes.
        /// </summary>
        internal List<int> GetInUseShiftPlanList(ITransactionHelper transaction)
        {
            _log.TraceEntry(transaction);

            var t = DataHelper.GetTransactionObject(transaction);
            List<int> retVal;

            try
            {
                retVal = _shiftPlanSql.GetInUseShiftPlanList(t);
            }
            catch (Exception exc)
            {
                _log.TraceCatch("Error occurred while retrieving data.", exc);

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

            _log.TraceExit(retVal);
            return retVal;
        }

        /// <summary>
        /// Sets IsInUse on each listed plan found by number. Numbers with no matching entry are
        /// ignored, and entries that are not listed keep their current value, so this method never
        /// clears the flag.
        /// </summary>
        public void JoinInUseWithShiftPlans(GeneriskIdOgCargoListe<int, ShiftPlanCargo> shiftPlans, List<int> inUseShiftPlans)
        {
            foreach (int m in inUseShiftPlans)
            {
                if (shiftPlans.ContainsKey(m))
                    shiftPlans[m].IsInUse = true;
            }
        }

        #region Shift plan generation events
        /// <summary>
        /// Progress events for generation. Every raise comes from the thread running
        /// GenerateShiftPlansData and its save helpers, never from the parallel preparation step,
        /// so handlers run one at a time and hold up generation while they run.
        /// </summary>
        public event ShiftPlanGenerationEventHandler ShiftPlanGenerationEventHandler;

        /// <summary>
        /// With no subscribers the invoke is skipped; the message is still written to the debug
        /// log.
        /// </summary>
        private void EmitShiftPlanGenerationEvent(ShiftPlanGenerationEvent e)
        {
            _log.Debug($"Emitted shift plan generation event, msg = {e.Message}");
            ShiftPlanGenerationEventHandler?.Invoke(this, e);
        }

        #endregion


        public void RegenerateShiftPlanAssignmentDataForYear(int year)
        {
            RegenerateShiftPlanAssignmentDataForYear(year, null);
        }
        /// <summary>
        /// Regenerates every assignment the setup built by
        /// ShiftPlanGenerationSetup.AllSetupsForYear covers for that year.
        /// </summary>
        internal void RegenerateShiftPlanAssignmentDataForYear(int year, ITransactionHelper transaction)
        {
            GenerateShiftPlansData(ShiftPlanGenerationSetup.AllSetupsForYear(year), transaction);
        }

        public void GenerateShiftPlansData(ShiftPlanGenerationSetup setup)
        {
            GenerateShiftPlansData(setup, null);
        }
        /// <summary>
        /// Runs generation in fixed stages: pick the assignments the setup covers, load all lookups
        /// once, check that the yearly calendar reaches far enough, build the deviation rows in
        /// parallel, then write updates before inserts and notify the data monitor. A save failure
        /// is counted per group or batch and reported as an event without stopping the run. Any
        /// other exception raises a FailedCompletely event and is rethrown.
        /// </summary>
        internal void GenerateShiftPlansData(ShiftPlanGenerationSetup setup, ITransactionHelper transaction)
        {
            _log.TraceEntry(setup, transaction);

            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                var sw = new Stopwatch();
                sw.Start();

                var initializeDateEvent = new ShiftPlanGenerationEvent(WinTid.InitializingData, ProgressEventType.Info);
                EmitShiftPlanGenerationEvent(initializeDateEvent);

                var filteredShiftPlans = GetFilteredShiftPlansToGenerate(setup, t);

                // With no matching assignments the run ends with a FinishedCompletely "no shift
                // plans" event. This has to happen before the mapping is built, because
                // GetEarliestStartTimeOfShiftPlansFromSetup takes the Min of the start dates and
                // would throw on an empty list.
                if (filteredShiftPlans.Count == 0)
                {
                    EmitNoShiftPlansFoundToGenerateEvent();
                    _log.TraceExit();
                    return;
                }

                var mapping = GetShiftPlanGenerationMappings(filteredShiftPlans, setup, t);

                // The calendar check needs MaxDateInCalendar from the mapping, so it can run only
                // after the lookups are loaded.
                ValidateShiftPlanGenerationSetup(setup, mapping);

                var preparingDataEvent = new ShiftPlanGenerationEvent(WinTid.PreparingData, ProgressEventType.Info);
                EmitShiftPlanGenerationEvent(preparingDataEvent);

                //Prepare lists for insert and update
                PregenerateShiftPlanGenerationDataForSaving(setup, filteredShiftPlans, mapping, out var cargosToUpdate, out var cargosToInsert);


                long okCount = 0;
                long errorCount = 0;
                // totalCount counts day rows, not assignments. A run can find assignments yet
                // produce no rows, when every day is skipped or comes out unchanged, and then ends
                // the same way as a run that found none.
                long totalCount = cargosToUpdate.Count + cargosToInsert.Count;
                if (totalCount == 0)
                {
                    EmitNoShiftPlansFoundToGenerateEvent();
                    _log.TraceExit();
                    return;
                }

                var startedSavingEvent = new ShiftPlanGenerationEvent(WinTid.StartedSavingData, ProgressEventType.Info);
                EmitShiftPlanGenerationEvent(startedSavingEvent);

                //Used to calculate time rest of process
                List<double> executionTimeSpentList = new List<double>();

                //Updates
                UpdateEmployeeDeviationCalendarsAsGroups(ref okCount, ref errorCount, totalCount, ref executionTimeSpentList, t, cargosToUpdate);

                //Inserts
                InsertEmployeeDeviationCalendarsAsBatches(ref okCount, ref errorCount, totalCount, ref executionTimeSpentList, t, cargosToInsert);

                //Informs client that data must be updated
                DataMonitorService.SaveDataUpdateForIdentity(WinTidDataType.ShiftPlan, t);

                // The elapsed time comes from the stopwatch started at the top, so the reported
                // time includes loading and preparation as well as saving.
                EmitShiftPlanGenerationFinishedEvent(okCount, errorCount, totalCount, sw);

                sw.Stop();
                _log.TraceExit();
            }
            catch (Exception exc)
            {
                // The failure event is raised before logging and rethrowing, so listeners learn of
                // the failure even if the caller catches the exception.
                EmitShiftPlanGenerationEvent(new ShiftPlanGenerationEvent(WinTid.GeneratingShiftPlansFailed, ProgressEventType.FailedCompletely));
                _log.TraceCatch("Failure generating shift plan assignmnent data", exc);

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

        private void EmitNoShiftPlansFoundToGenerateEvent()
        {
            EmitShiftPlanGenerationEvent(new ShiftPlanGenerationEvent(WinTid.NoShiftPlansFoundForGenerating, ProgressEventType.FinishedCompletely));
        }

        /// <summary>
        /// Builds the deviation rows for the chosen assignments in parallel, one assignment per
        /// iteration, and splits them into new rows to insert and existing, changed rows to update.
        /// A failure for one assignment is logged and ends that assignment's work. It is not added
        /// to errorCount, so the totals reported later cover only rows that were built.
        /// </summary>
        private void PregenerateShiftPlanGenerationDataForSaving(
            ShiftPlanGenerationSetup setup,
            List<EmployeeShiftPlanCargo> shiftPlansToGenerate,
            ShiftPlanGenerationMap mapping,
            out List<AnsattAvvikKalenderCargo> cargosToUpdate,
            out List<AnsattAvvikKalenderCargo> cargosToInsert)
        {
            //Decreases memory usage, holds references instead of duplicating mapping
            var concurrentMappingHolder = new ConcurrentBag<ShiftPlanGenerationMap>(new List<ShiftPlanGenerationMap> { mapping });

            // Concurrent bags are needed because iterations add rows at the same time. Bag order
            // is arbitrary, which is why both lists are sorted by date at the end.
            var concurrentUpdateList = new ConcurrentBag<AnsattAvvikKalenderCargo>();
            var concurrentInsertList = new ConcurrentBag<AnsattAvvikKalenderCargo>();
            
            Parallel.ForEach(shiftPlansToGenerate, shiftPlanAssignment =>
            {
                try
                {
                    // Every iteration gets the same mapping instance. Its dictionaries are read
                    // concurrently, and existing deviation cargos taken from it are modified in
                    // place.
                    var currentMapping = concurrentMappingHolder.First();

                    //If not full year - start date might not be beginning of year, check that
                    var startDate = GetShiftPlanAssignmentsStartDateFromSetup(shiftPlanAssignment, setup);

                    //If not full year - end date might not be end of year, check that
                    var endDate = GetShiftPlanAssignmentsEndDateFromSetup(shiftPlanAssignment, setup, currentMapping);

                    //Insert of update all data into the list
                    GenerateShiftPlanDataInIntervalForPosition(shiftPlanAssignment, startDate, endDate, currentMapping, ref concurrentUpdateList, ref concurrentInsertList);
                }
                catch (Exception exc)
                {
                    // Exceptions from resolving dates, such as the year check in
                    // GetShiftPlanAssignmentsEndDateFromSetup, and from building rows end up here.
                    // Rows already added for earlier days of that assignment stay in the bags.
                    var msg = $@"Failure preparing shift plan assignment data for positionId {shiftPlanAssignment.AnsattNr}
                        on shift plan start date {shiftPlanAssignment.StartDate.ToShortDateString()} for shiftplan Id {shiftPlanAssignment.ShiftPlanNr}";
                    _log.TraceCatch(msg, exc);
                }
            });

            //Convert it back to lists
            cargosToUpdate = concurrentUpdateList.OrderBy(x => x.Dato).ToList();
            // Sorting by Dato gives both lists a fixed date order. The grouping in
            // UpdateEmployeeDeviationCalendarsAsGroups and the batching in
            // InsertEmployeeDeviationCalendarsAsBatches then follow that order.
            cargosToInsert = concurrentInsertList.OrderBy(x => x.Dato).ToList();
        }

        /// <summary>
        /// Records the average seconds per row for one group or batch, rounded to 6 decimals; for
        /// example, 30 rows saved in 0.45 s add 0.015. The list holds one sample per group or
        /// batch, and EmitShiftPlanItemGeneratedEvent averages the samples to estimate the time
        /// remaining.
        /// </summary>
        private void AddToExecutionTimeSpentList(ref List<double> timeSpentList, Stopwatch sw, int groupSize)
        {
            var thisTime = sw.Elapsed.TotalSeconds / groupSize;
            timeSpentList.Add(Math.Round(thisTime, 6));
        }

        /// <summary>
        /// Inserts new rows in batches of at most 30 per call. A failing batch counts all its rows
        /// as errors and raises a FailedOnePart event, and the loop goes on with the next batch;
        /// the transaction is not aborted here. Timing and a progress event follow each batch,
        /// whether it failed or not.
        /// </summary>
        private void InsertEmployeeDeviationCalendarsAsBatches(ref long okCount, ref long errorCount, long totalCount, ref List<double> executionTimeSpentList, ITransactionHelper t, List<AnsattAvvikKalenderCargo> cargosToInsert)
        {
            var sw = new Stopwatch();
            const int max = 30;
            foreach (var cargoGroup in cargosToInsert.Batch(max))
            {
                sw.Restart();
                var currentCargoGroupCount = cargoGroup.Count();
                try
                {   
                    _ats.SaveMultipleEmployeeDeviationCargos(cargoGroup.ToList(), t);
                    okCount += currentCargoGroupCount;
                }
                catch (Exception ex)
                {
                    errorCount += currentCargoGroupCount;
                    EmitShiftPlanGenerationSaveFailedEvent(ex, okCount, errorCount, totalCount, inserting: true);
                }

                //Add to time spent list
                AddToExecutionTimeSpentList(ref executionTimeSpentList, sw, currentCargoGroupCount);
                
                //Emit progress event
                EmitShiftPlanItemGeneratedEvent(okCount, errorCount, totalCount, executionTimeSpentList);
            }
        }

        /// <summary>
        /// Groups changed rows by mustering scheme, production scheme and date, so each group is
        /// written with one call that applies the reference cargo's values to all of its positions.
        /// For example, 200 positions moved to the same two schemes on one date become a single
        /// update.
        /// </summary>
        private void UpdateEmployeeDeviationCalendarsAsGroups(ref long okCount, ref long errorCount, long totalCount, ref List<double> executionTimeSpentList, ITransactionHelper t, List<AnsattAvvikKalenderCargo> cargosToUpdate)
        {
            var cargoGroups = cargosToUpdate
                .GroupBy(x => (x.MSkjemaNr, x.PSkjemaNr, x.Dato)).ToList();

            var sw = new Stopwatch();
            foreach (var cargoGroup in cargoGroups)
            {
                sw.Restart();
                var currentCargoGroupCount = cargoGroup.Count();
                try
                {
                    //All these are the same inside the group
                    var referenceCargo = cargoGroup.First();

                    //All goes here
                    var allDates = cargoGroup.Select(x => x.Dato).Distinct().ToList();
                    // Because the date is part of the group key, allDates holds exactly one date;
                    // position ids are de-duplicated before the call.
                    var allIds = cargoGroup.Select(x => x.AnsattNr).Distinct().ToList();

                    //SQL that updates all cargos using the reference for schemanr and work hours, knowing who and when
                    _ats.UpdateEmployeeDeviationCalendarsOnDates(referenceCargo, allIds, allDates, t);
                    okCount += currentCargoGroupCount;
                }
                catch (Exception ex)
                {
                    // On failure the whole group is counted as errors and reported, and the next
                    // group is still attempted within the same transaction.
                    errorCount += currentCargoGroupCount;
                    EmitShiftPlanGenerationSaveFailedEvent(ex, okCount, errorCount, totalCount, inserting: false);
                }

                //Add to time spent list
                AddToExecutionTimeSpentList(ref executionTimeSpentList, sw, currentCargoGroupCount);

                //Emit progress event
                EmitShiftPlanItemGeneratedEvent(okCount, errorCount, totalCount, executionTimeSpentList);
            }
        }

        /// <summary>
        /// Picks the insert or update message, logs the exception with it and raises a
        /// FailedOnePart event. The long counters are narrowed to int for the event.
        /// </summary>
        private void EmitShiftPlanGenerationSaveFailedEvent(Exception ex, long okCount, long errorCount, long totalCount, bool inserting)
        {
            var failureMsg = inserting ? WinTid.FailureSavingNewShiftPlanData : WinTid.FailureUpdatingExistingShiftPlanData;

            _log.TraceCatch(failureMsg, ex);

            var failureEvent = new ShiftPlanGenerationEvent(failureMsg, (int)okCount, (int)errorCount, (int)totalCount, ProgressEventType.FailedOnePart);
            EmitShiftPlanGenerationEvent(failureEvent);
        }

        /// <summary>
        /// The completion message is the usual progress summary followed by the time spent, taken
        /// from the run's stopwatch.
        /// </summary>
        private void EmitShiftPlanGenerationFinishedEvent(long okCount, long errorCount, long totalCount, Stopwatch stopwatch)
        {
            var completedMessage = GetShiftPlanGeneratedProgressMessage(okCount, errorCount, totalCount) + DateTimeHelper.GetTimeSpentString(stopwatch.Elapsed.TotalSeconds);
            var completedEvent = new ShiftPlanGenerationEvent(completedMessage, (int)okCount, (int)errorCount, (int)totalCount, ProgressEventType.FinishedCompletely);
            EmitShiftPlanGenerationEvent(completedEvent);
        }

        /// <summary>
        /// A time-remaining estimate is added only once there are more than 250 group or batch
        /// samples and the run has more than 500 rows in total; shorter runs never show one.
        /// </summary>
        private bool CanUseExecutionTimeMeasurements(List<double> executionTimeSpentList, long totalCount)
        {
            //Conditions to start calculating time remaining
            const int minimumSampleSize = 250;

            return executionTimeSpentList.Count > minimumSampleSize && totalCount > 500;
        }

        private string GetShiftPlanGeneratedProgressMessage(long okCount, long errorCount, long totalCount)
        {
            // The format string receives the ok, total and error counts, in that order, as
            // arguments 0, 1 and 2.
            return string.Format(WinTid.GeneratedXOutOfYShiftPlans, okCount, totalCount, errorCount);
        }

        private void EmitShiftPlanItemGeneratedEvent(long okCount, long errorCount, long totalCount, List<double> executionTimeSpentList)
        {
            var baseMsg = GetShiftPlanGeneratedProgressMessage(okCount, errorCount, totalCount);

            if (CanUseExecutionTimeMeasurements(executionTimeSpentList, totalCount))
            {
                //Adding time remaining to the message
                var avgValue = Math.Round(executionTimeSpentList.Average(), 3);
                var processedTotal = okCount + errorCount;

                // Example: samples averaging 0.0123 s round to 0.012; with 1000 rows in total and
                // 400 processed, 600 × 0.012 = 7.2, which rounds to 7 seconds remaining.
                var timeRemainingInSeconds = Math.Round((totalCount - processedTotal) * avgValue, 0);
                baseMsg += DateTimeHelper.GetTimeRemainingString(timeRemainingInSeconds);
            }

            // Each progress event uses the FinishedOnePart type, whether the group or batch before
            // it succeeded or failed.
            var completedEvent = new ShiftPlanGenerationEvent(baseMsg, (int)okCount, (int)errorCount, (int)totalCount, ProgressEventType.FinishedOnePart);
            EmitShiftPlanGenerationEvent(completedEvent);
        }

        /// <summary>
        /// Narrows the assignments in three steps: the SQL query by plan id and position ids, then
        /// a year-overlap filter and a date-interval overlap filter applied in memory.
        /// </summary>
        private List<EmployeeShiftPlanCargo> GetFilteredShiftPlansToGenerate(ShiftPlanGenerationSetup setup, ITransactionHelper t)
        {
            // A null id list is passed when the setup does not filter by id; the position list is
            // treated the same way when no position filter is used.
            var shiftPlanIds = setup.FilterType == ShiftPlanGenerationSetup.GenerationFilterType.ById
                                   ? new List<int> { setup.ShiftPlanId }
                                   : null;

            var positionIds = setup.UsingPositionFilter
                                  ? setup.PositionIds
                                  : null;

            //If we are using a non empty position filter, we do not have to query
            if (setup.UsingPositionFilter && positionIds.IsNullOrEmpty())
                return new List<EmployeeShiftPlanCargo>();

            var toReturn = ListAssignedShiftPlansByIds(shiftPlanIds, positionIds, t);

            if (setup.DurationType == ShiftPlanGenerationSetup.GenerationDurationType.Year)
            {
                //Checks if this year is inside some year of the interval
                toReturn = toReturn.Where(x => {
                    // An assignment overlaps year Y when it starts in or before Y and is either
                    // open-ended or ends in or after Y. One running from the year before Y to the
                    // year after is kept; one that ended the year before is dropped.
                    bool startLte = x.StartDate.Year <= setup.Year;
                    bool endGte = x.IsOpenEnded || x.EndDate.Year >= setup.Year;
                    return startLte && endGte;
                }).ToList();
            }

            if (setup.UsingDateFiltering)
            {
                //Checks if our intervals have any intersection with our filter interval
                toReturn = toReturn.Where(x => {
                    // Interval overlap: the assignment must start on or before ToDate and be
                    // open-ended or end on or after FromDate, so an assignment ending exactly on
                    // FromDate is still included.
                    bool startLte = x.StartDate <= setup.ToDate;
                    bool endGte = x.IsOpenEnded || x.EndDate >= setup.FromDate;
                    return startLte && endGte;
                }).ToList();
            }
            return toReturn;
        }

        /// <summary>
        /// Refuses to generate past the last date of the yearly calendar. In year mode the calendar
        /// has to reach the selected year; with date filtering, neither bound may lie after
        /// MaxDateInCalendar. Both cases lead to the same exception.
        /// </summary>
        private void ValidateShiftPlanGenerationSetup(ShiftPlanGenerationSetup setup, ShiftPlanGenerationMap mapping)
        {
            bool throwCondition = false;

            if (setup.DurationType == ShiftPlanGenerationSetup.GenerationDurationType.Year)
            {
                // Only years are compared here. A calendar whose last date falls inside year Y can
                // still generate Y, but not Y+1.
                throwCondition = mapping.MaxDateInCalendar.Year < setup.Year;
            }

            if (!throwCondition && setup.UsingDateFiltering)
            {
                throwCondition = setup.FromDate > mapping.MaxDateInCalendar || setup.ToDate > mapping.MaxDateInCalendar;
            }

            if (throwCondition)
                throw new WinTidApplicationException(WinTid.CantGenerateDataWhenYearlyCalendarNotGenerated);
        }

        /// <summary>
        /// In year mode an assignment keeps its own start when it begins in the selected year and
        /// otherwise starts on 1 January, since the year filter leaves only assignments that
        /// started earlier. With date filtering, an assignment starting on or before FromDate
        /// begins at FromDate; one starting later keeps its own start.
        /// </summary>
        private DateTime GetShiftPlanAssignmentsStartDateFromSetup(EmployeeShiftPlanCargo shiftPlanAssignment, ShiftPlanGenerationSetup setup)
        {
            DateTime retVal;
            if (setup.DurationType == ShiftPlanGenerationSetup.GenerationDurationType.Year)
            {
                retVal = (shiftPlanAssignment.StartDate.Year == setup.Year) ? shiftPlanAssignment.StartDate : new DateTime(setup.Year, 1, 1);
            }
            else
            {
                retVal = shiftPlanAssignment.StartDate;
            }

            //Start date might need to be increased, if the dates are 
            // not filtered on the day of the week of the period
            if (setup.UsingDateFiltering && shiftPlanAssignment.StartDate <= setup.FromDate)
            {
                retVal = setup.FromDate;
            }

            return retVal;
        }

        /// <summary>
        /// Gives the start of the window for which holidays, approved shifts and deviation
        /// calendars are loaded in bulk. Date filtering replaces the minimum start with FromDate;
        /// year mode then moves an earlier start up to 1 January and throws when the start falls
        /// after the selected year.
        /// </summary>
        private DateTime GetEarliestStartTimeOfShiftPlansFromSetup(List<EmployeeShiftPlanCargo> filteredShiftPlans, ShiftPlanGenerationSetup setup)
        {
            var earliestStart = filteredShiftPlans.Select(x => x.StartDate).Min();
            if (setup.UsingDateFiltering)
            {
                earliestStart = setup.FromDate;
            }

            if (setup.DurationType == ShiftPlanGenerationSetup.GenerationDurationType.Year)
            {
                if (earliestStart.Year == setup.Year)
                    return earliestStart;
                if (earliestStart.Year < setup.Year)
                    return new DateTime(setup.Year, 1, 1);

                throw new WinTidApplicationException("Cant set start time of shift plan assignment generation earlier than selected year");
            }

            return earliestStart;
        }

        //The fastest possible path to generation
        private ShiftPlanGenerationMap GetShiftPlanGenerationMappings(List<EmployeeShiftPlanCargo> filteredShiftPlans, ShiftPlanGenerationSetup setup, ITransactionHelper t)
        {
            // Loads every lookup generation needs into one ShiftPlanGenerationMap, so the parallel
            // step does no database work. The load window runs from the earliest start to the
            // latest end over all chosen assignments.
            var approveService = new ShiftService.ShiftService();

            var earliestStart = GetEarliestStartTimeOfShiftPlansFromSetup(filteredShiftPlans, setup);
            var maxYearInCalendar = _baseDataService.GetMaximumDateInYearlyCalendar(t);
            var latestEnd = GetLatestEndTimeFromFilteredShiftPlans(filteredShiftPlans, setup, maxYearInCalendar);

            //Calculation schemes
            var workschemesMap = _calculationSchemeService.ListCalculationSchemas(t).Values.ToDictionary(x => x.SkjemaNr, x => x);

            //Holidays
            var holidayProfileMap = new Dictionary<int, List<KalHellidagsprofilCargo>>();
            var holidayShiftProfileMap = new Dictionary<int, List<KalHellidagsprofilSkiftCargo>>();
            var allPublicHolidaysList = new List<HolidaysCargo>();

            //if any of our shiftplans have public holiday allowed - get holiday data
            var shiftPlansMap = GetShiftPlansMapFromSetup(setup, t);

            // Holiday profiles, holiday shift profiles and holiday dates are loaded only when at
            // least one chosen assignment's plan allows public holidays. Otherwise they stay
            // empty, and the holiday branch in generation finds nothing.
            if (filteredShiftPlans.Any(x => shiftPlansMap.ContainsKey(x.ShiftPlanNr) && shiftPlansMap[x.ShiftPlanNr].IsPublicHolidayAllowed))
            {
                holidayProfileMap = _baseDataService.ListHolidayProfiles(t);
                holidayShiftProfileMap = _baseDataService.ListHolidayShiftProfiles(t);
                allPublicHolidaysList = _baseDataService.GetHolidaysInDateInterval(earliestStart, latestEnd, t);
            }

            // Position ids are de-duplicated and, with a position filter, limited to the filter,
            // so approved shifts and deviation calendars are fetched only for positions that take
            // part in the run.
            var identities = filteredShiftPlans.Select(x => x.AnsattNr).Distinct().ToList();

            if (setup.UsingPositionFilter)
            {
                identities = identities.Where(x => setup.PositionIds.Contains(x)).ToList();
            }

            //Approved shifts
            var approvedShiftsPerDayMap = new Dictionary<DateTime, HashSet<long>>();
            // Approved shifts are fetched only when the licence has Staffing. Without it the map
            // stays empty, and no day is skipped because of a shift assignment.
            if (_securityService.HentLisens(t).Staffing)
            {
                approvedShiftsPerDayMap = approveService.ListShiftsApprovedToPositions(identities, earliestStart, latestEnd, t);
            }

            //Deviation calendars
            var allDeviationCalendarsInInterval = _ats.GetDeviationCalendarsInIntervalForPositionsInList(identities, earliestStart, latestEnd, t);

            return new ShiftPlanGenerationMap { ApprovedShiftsMap = approvedShiftsPerDayMap, WorkSchemeMap = workschemesMap, HolidayProfilesMap = holidayProfileMap, HolidayShiftProfilesMap = holidayShiftProfileMap, DeviationCalendarsList = allDeviationCalendarsInInterval, HolidaysMap = allPublicHolidaysList, ShiftPlansMap = shiftPlansMap, MaxDateInCalendar = maxYearInCalendar };
        }

        /// <summary>
        /// A by-id setup loads just that plan, with its cycle hours and rows. Any other setup loads
        /// every plan with rows, keyed by plan number. Generation indexes this map with each
        /// assignment's plan number, so a by-id setup relies on the SQL filter returning only
        /// assignments of that plan.
        /// </summary>
        private Dictionary<int, ShiftPlanCargo> GetShiftPlansMapFromSetup(ShiftPlanGenerationSetup setup, ITransactionHelper t)
        {
            Dictionary<int, ShiftPlanCargo> shiftPlansMap;
            if (setup.FilterType == ShiftPlanGenerationSetup.GenerationFilterType.ById)
            {
                var retVal = GetShiftPlanWithCycleHours(setup.ShiftPlanId, t);
                retVal.ShiftPlanRows = GetShiftPlanRows(setup.ShiftPlanId, t);

                shiftPlansMap = new Dictionary<int, ShiftPlanCargo> { { setup.ShiftPlanId, retVal } };
            }
            else
            {
                shiftPlansMap = GetAllShiftPlansWithRows(t).Values.ToDictionary(x => x.ShiftPlanNr, x => x);
            }

            return shiftPlansMap;
        }

        /// <summary>
        /// Date filtering ends the window at ToDate. Year mode ends it at 31 December of the
        /// selected year when any assignment is open-ended or none has a set end, and otherwise at
        /// the earlier of the latest set end and 31 December. In the remaining case the window ends
        /// at the calendar's last date when any assignment is open-ended, and otherwise at the
        /// earlier of the latest end and that date.
        /// </summary>
        private DateTime GetLatestEndTimeFromFilteredShiftPlans(List<EmployeeShiftPlanCargo> filteredShiftPlans, ShiftPlanGenerationSetup setup, DateTime maxYearInCalendar)
        {
            if (setup.UsingDateFiltering)
            {
                return setup.ToDate;
            }

            if (setup.DurationType == ShiftPlanGenerationSetup.GenerationDurationType.Year)
            {
                // new DateTime(Y + 1, 1, 1).AddDays(-1) gives 31 December of year Y.
                var latestInYearInCalendar = new DateTime(setup.Year + 1, 1, 1).AddDays(-1);
                if (filteredShiftPlans.Any(x => x.IsOpenEnded)) return latestInYearInCalendar;

                var endDates = filteredShiftPlans
                    .Where(x => x.EndDate != PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                    .Select(x => x.EndDate).ToList();
                if (endDates.Count <= 0) return latestInYearInCalendar;

                return DateTimeHelper.MinOfDates(endDates.Max(), latestInYearInCalendar);
            }

            if (filteredShiftPlans.Any(x => x.IsOpenEnded))
                return maxYearInCalendar;

            //If not any is open ended, get the max time of the end dates!
            var maxOfAll = filteredShiftPlans.Select(x => x.EndDate).Max();
            return (maxOfAll < maxYearInCalendar) ? maxOfAll : maxYearInCalendar;
        }

        /// <summary>
        /// Complete mode uses the assignment's own end, or the calendar's last date when the
        /// assignment is open-ended. Year mode ends at 31 December for open-ended assignments and
        /// those ending in a later year, keeps an end that falls inside the year, and throws for
        /// one that ended before the year. With date filtering, ToDate also caps the result.
        /// </summary>
        private DateTime GetShiftPlanAssignmentsEndDateFromSetup(EmployeeShiftPlanCargo shiftPlanAssignment, ShiftPlanGenerationSetup setup, ShiftPlanGenerationMap mapping)
        {
            DateTime retVal;
            if (setup.DurationType == ShiftPlanGenerationSetup.GenerationDurationType.Complete)
            {
                // In Complete mode, open-ended assignments run up to the last generated
                // calendar date.
                retVal = shiftPlanAssignment.IsOpenEnded ? mapping.MaxDateInCalendar : shiftPlanAssignment.EndDate;
            }
            else if (shiftPlanAssignment.IsOpenEnded)
            {
                retVal = new DateTime(setup.Year + 1, 1, 1).AddDays(-1);
            }
            else if (shiftPlanAssignment.EndDate.Year == setup.Year)
            {
                retVal = shiftPlanAssignment.EndDate;
            }
            else if (shiftPlanAssignment.EndDate.Year > setup.Year)
            {
                retVal = new DateTime(setup.Year + 1, 1, 1).AddDays(-1);
            }
            else
            {
                throw new WinTidApplicationException($@"Cant generate shift plan data for year {setup.Year} as
                        shift plan assignment ends on year {shiftPlanAssignment.EndDate.Year}");
            }

            //If we are using a date interval we cant generate data after our required time
            if (setup.UsingDateFiltering && setup.ToDate <= retVal)
            {
                return setup.ToDate;
            }

            return retVal;
        }

        /// <summary>
        /// Maps a date to a 1-based day number in the cycle. The offset places the assignment's
        /// start at its weekday position (Monday 1 to Sunday 7) inside week WeekNr of the cycle.
        /// The days since the start are added, and the cycle length is subtracted until the value
        /// fits.
        /// </summary>
        private int CalculateDayNumberOfShiftCycleFromDate(ShiftPlanCargo shiftPlan, EmployeeShiftPlanCargo shiftPlanAssignment, DateTime date)
        {
            var weekNrAdjusting = (shiftPlanAssignment.StartDate.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)shiftPlanAssignment.StartDate.DayOfWeek)  // 1-7 constant number
                                        + (shiftPlanAssignment.WeekNr - 1) * 7; // 1 ->7, 2 -> 14, 3 ->21 etc
            // Example: a start on a Wednesday with WeekNr 2 gives an offset of 3 + 7 = 10. A date
            // 10 days later gives 20, and with 14 rows one subtraction yields day 6.
            var dayDifference = (int)(date - shiftPlanAssignment.StartDate.Date).TotalDays;
            dayDifference += weekNrAdjusting;

            var countShiftPlanRows = shiftPlan.ShiftPlanRows.Count;

            // Used to make sure nothing breaks if there are no rows...
            if (countShiftPlanRows == 0)
                return 0;

            // The loop keeps positive results in the range 1 to count: 28 with 14 rows becomes 14,
            // where a modulo would give 0.
            while (dayDifference > countShiftPlanRows)
            {
                dayDifference -= countShiftPlanRows; // if difference > 9 then - 9, if difference > 18 then - 18 e.c.t
            }

            return dayDifference;
        }
        
        /// <summary>
        /// Walks one assignment day by day from startDate to endDate, pairing each date with the
        /// next cycle row. Only the first date's row is found by day number. After that the index
        /// moves one list position per day and wraps to 0, so the walk follows the cycle only when
        /// ShiftPlanRows is ordered by DayNr.
        /// </summary>
        private void GenerateShiftPlanDataInIntervalForPosition(EmployeeShiftPlanCargo shiftPlanAssignment, DateTime startDate, DateTime endDate, ShiftPlanGenerationMap mapping, ref ConcurrentBag<AnsattAvvikKalenderCargo> rowsToUpdate, ref ConcurrentBag<AnsattAvvikKalenderCargo> rowsToCreate)
        {
            // The plan must be present in ShiftPlansMap. A missing plan number throws, and the
            // exception is caught per assignment in PregenerateShiftPlanGenerationDataForSaving.
            var shiftPlan = mapping.ShiftPlansMap[shiftPlanAssignment.ShiftPlanNr];

            //No rows defined, we cant generate anything with precision
            if (shiftPlan.ShiftPlanRows.Count == 0) return;

            //Returns 1,2,3,4,5,6,7,1,2,3...  
            DateTime currentDate = startDate;

            int dayNumber = CalculateDayNumberOfShiftCycleFromDate(shiftPlan, shiftPlanAssignment, currentDate);

            int indexOfDayNumberInShiftPlanRows = shiftPlan.ShiftPlanRows.FindIndex(c => c.DayNr == dayNumber);

            void updateLoopVariables()
            {
                indexOfDayNumberInShiftPlanRows++;
                if (indexOfDayNumberInShiftPlanRows == shiftPlan.ShiftPlanRows.Count)
                {
                    indexOfDayNumberInShiftPlanRows = 0;
                }

                currentDate = currentDate.AddDays(1);
            }

            while (currentDate.Date <= endDate.Date)
            {
                var currentCycleDay = shiftPlan.ShiftPlanRows[indexOfDayNumberInShiftPlanRows];

                // An existing row is looked up in the mapping's DeviationCalendarsMap by position
                // and date. When none exists, a new row marked IsNew is created for this position
                // and date.
                var deviationCargoExists = mapping.DeviationCalendarsMap.ContainsKey(shiftPlanAssignment.AnsattNr) && mapping.DeviationCalendarsMap[shiftPlanAssignment.AnsattNr].ContainsKey(currentDate);

                //If none currently exists, a new one is created for the position on this date
                var deviationCargo = deviationCargoExists
                    ? mapping.DeviationCalendarsMap[shiftPlanAssignment.AnsattNr][currentDate]
                    : new AnsattAvvikKalenderCargo() { AnsattNr = shiftPlanAssignment.AnsattNr, Dato = currentDate, IsNew = true };

                // Days with a manual correction or an approved shift keep their current data. The
                // cycle index still advances, so the following days stay aligned with the cycle.
                if (FoundManualCorrectionOrShiftAssignment(deviationCargo, mapping, currentDate, shiftPlanAssignment.AnsattNr))
                {
                    updateLoopVariables();
                    continue;
                }
                // Marks the row as coming from ShiftPlan. Later runs then overwrite it instead of
                // skipping it as a correction, and DeleteEmployeeShiftPlanRelatedDataInInterval
                // treats it as generated data.
                deviationCargo.ComingFrom = ComingFromTypeEnum.ShiftPlan;
                deviationCargo.MSkjemaNr = currentCycleDay.MusteringScheme;
                deviationCargo.PSkjemaNr = currentCycleDay.ProductionScheme;

                //Public holidays
                if (shiftPlan.IsPublicHolidayAllowed && mapping.HolidaysDictionary.ContainsKey(currentDate))
                {
                    //There is a day that is a holiday, we check if it has changed, and we know that it is a public holiday, but might be other types also! 
                    var holidayTypeId = mapping.HolidaysDictionary[currentDate].HellTyperType;

                    //Handling holiday profiles
                    if (mapping.HolidayProfilesMap.ContainsKey(shiftPlan.PublicHolidayId))
                    {
                        // Holiday profiles are applied first and holiday shift profiles after
                        // them, so a shift profile maps from the schemes that the holiday profile
                        // may already have set.
                        UpdateDeviationCargoSchemesFromHolidayProfiles(ref deviationCargo, mapping, shiftPlan, currentCycleDay, holidayTypeId);
                    }

                    //Handling shift profiles
                    if (mapping.HolidayShiftProfilesMap.ContainsKey(shiftPlan.PublicHolidayShiftId))
                    {
                        UpdateDeviationCargoSchemesFromHolidayShiftProfiles(ref deviationCargo, mapping.HolidayShiftProfilesMap[shiftPlan.PublicHolidayShiftId], holidayTypeId);
                    }
                }

                // New rows go to the insert list. Existing rows go to the update list only when
                // IsChanged is set, so an existing row whose schemes came out the same is not
                // written.
                if (deviationCargo.IsNew)
                {
                    rowsToCreate.Add(deviationCargo);
                }
                else if (deviationCargo.IsChanged)
                {
                    rowsToUpdate.Add(deviationCargo);
                }

                updateLoopVariables();
            }
        }

        /// <summary>
        /// A stored row that is not marked as coming from ShiftPlan counts as a correction; a new
        /// row never does. An approved shift for the position on that date also blocks generation.
        /// In either case a debug line is written and the method returns true.
        /// </summary>
        private bool FoundManualCorrectionOrShiftAssignment(AnsattAvvikKalenderCargo deviationCargo, ShiftPlanGenerationMap mapping, DateTime currentDate, long positionId)
        {
            //updated/correctly-fetched from database, comingfrom is not shiftplan, skip generation
            var correctedExists = !deviationCargo.IsNew && (deviationCargo.ComingFrom != ComingFromTypeEnum.ShiftPlan);

            //There exists shiftassignment and of the set date, skip generation
            var existingApprovedShiftExists = mapping.ApprovedShiftsMap.ContainsKey(currentDate) && mapping.ApprovedShiftsMap[currentDate].Contains(positionId);

            if (correctedExists || existingApprovedShiftExists)
            {
                var correctionText = correctedExists ? " existing correction " : "";
                var approvedText = existingApprovedShiftExists ? " shift assignment " : "";

                var msg = $@"PositionId {positionId} has: {correctionText}{approvedText}
                        on {currentDate.ToShortDateString()}, skipping.";
                _log.Debug(msg);
                return true;
            }
            return false;
        }

        /// <summary>
        /// From the plan's holiday profile, takes the entry for this holiday type with the lowest
        /// KalHellTid; when there is none, the cargo is left unchanged. With SjekkBytte 1, the
        /// schemes are replaced only when the row's mustering scheme has SkalByttes set in
        /// WorkSchemeMap. Any other SjekkBytte value replaces them unconditionally.
        /// </summary>
        private void UpdateDeviationCargoSchemesFromHolidayProfiles(ref AnsattAvvikKalenderCargo deviationCargo, ShiftPlanGenerationMap mapping, ShiftPlanCargo shiftPlan, CycleDay shiftPlanRow, int holidayTypeId)
        {
            var sameHolidayType = mapping.HolidayProfilesMap.ContainsKey(shiftPlan.PublicHolidayId) ? mapping.HolidayProfilesMap[shiftPlan.PublicHolidayId] : new List<KalHellidagsprofilCargo>();

            var profileEntry = sameHolidayType
                .Where(x => x.HellTyperType == holidayTypeId).OrderBy(x => x.KalHellTid)
                .FirstOrDefault();

            if (profileEntry == null) return; //no day defined - do nothing

            if (profileEntry.SjekkBytte == 1) //We check work hours
            {
                // WorkSchemeMap is indexed directly, so a mustering scheme missing from the
                // calculation schemes throws. That stops the remaining days of this assignment,
                // while rows already added for its earlier days stay in the lists.
                if (mapping.WorkSchemeMap[shiftPlanRow.MusteringScheme].SkalByttes) //we should change work schedule
                {
                    deviationCargo.MSkjemaNr = profileEntry.SkjemaNr;
                    deviationCargo.PSkjemaNr = profileEntry.SkjemaNrProd;
                }
            }
            else //We set new schemas, no need to check for work hours
            {
                deviationCargo.MSkjemaNr = profileEntry.SkjemaNr;
                deviationCargo.PSkjemaNr = profileEntry.SkjemaNrProd;
            }
        }
        #region Methods for getting employeeShiftPlans or broken validations


        public List<EmployeeShiftPlanCargo> ListAllAssignedShiftPlans()
        {
            // Calls the id-filtered query with a null id list and no caller transaction.
            return ListAssignedShiftPlansByIds(null, transaction: null);
        }

        internal List<EmployeeShiftPlanCargo> ListAllAssignedShiftPlans(ITransactionHelper transaction)
        {
            return ListAssignedShiftPlansByIds(null, transaction: transaction);
        }

        [Log]
        internal List<EmployeeShiftPlanCargo> ListAssignedShiftPlansByIds(List<int> shiftPlanIds, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t => _shiftPlanSql.ListAssignedShiftPlansByIds(shiftPlanIds, t));
        }

        /// <summary>
        /// This overload adds a position filter. GetFilteredShiftPlansToGenerate calls it with null
        /// for whichever filter the setup does not use.
        /// </summary>
        [Log]
        internal List<EmployeeShiftPlanCargo> ListAssignedShiftPlansByIds(List<int> shiftPlanIds, List<long> positionIds, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t => _shiftPlanSql.ListAssignedShiftPlansByIds(shiftPlanIds, positionIds, t));
        }

        public GeneriskIdOgCargoListe<int, EmployeeShiftPlanCargo> GetEmployeeShiftPlans(long employeeNr)
        {
            return GetEmployeeShiftPlans(employeeNr, null);
        }
        /// <summary>
        /// Returns the stored assignments of one position. SaveEmployeeShiftPlans uses the result
        /// as the original state, both for clearing generated data and for audit diffs.
        /// </summary>
        internal GeneriskIdOgCargoListe<int, EmployeeShiftPlanCargo> GetEmployeeShiftPlans(long employeeNr, ITransactionHelper transaction)
        {
            _log.TraceEntry(employeeNr, transaction);

            var t = DataHelper.GetTransactionObject(transaction);
            GeneriskIdOgCargoListe<int, EmployeeShiftPlanCargo> retVal;
            try
            {
                retVal = _shiftPlanSql.GetEmployeeShiftPlans(employeeNr, t);
            }
            catch (Exception exc)
            {
                _log.TraceCatch("Error occurred while retrieving data.", exc);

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
            _log.TraceExit(retVal);

            return retVal;

        }
        public GeneriskIdOgCargoListe<int, EmployeeShiftPlanCargo> GetEmployeeShiftPlansByShiftPlanId(int shiftPlanNr)
        {
            return GetEmployeeShiftPlansByShiftPlanId(shiftPlanNr, null);
        }
        internal GeneriskIdOgCargoListe<int, EmployeeShiftPlanCargo> GetEmployeeShiftPlansByShiftPlanId(int shiftPlanNr, ITransactionHelper transaction)
        {
            _log.TraceEntry(shiftPlanNr, transaction);

            var t = DataHelper.GetTransactionObject(transaction);
            GeneriskIdOgCargoListe<int, EmployeeShiftPlanCargo> retVal;
            try
            {
                retVal = _shiftPlanSql.GetEmployeeShiftPlansByShiftPlanId(shiftPlanNr, t);
            }
            catch (Exception exc)
            {
                _log.TraceCatch("Error occurred while retrieving data.", exc);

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
            _log.TraceExit(retVal);

            return retVal;
        }
        public GeneriskIdOgCargoListe<int, EmployeeShiftPlanCargo> GetEmployeeShiftPlansByPositionList(List<long> positionList)
        {
            return GetEmployeeShiftPlansByPositionList(positionList, null);
        }
        /// <summary>
        /// Passes the position ids to the SQL layer's GetEmployeeShiftPlansByManager. The batch
        /// save paths use the result as the stored assignments of all positions involved.
        /// </summary>
        internal GeneriskIdOgCargoListe<int, EmployeeShiftPlanCargo> GetEmployeeShiftPlansByPositionList(List<long> positionList, ITransactionHelper transaction)
        {
            _log.TraceEntry(positionList, transaction);

            var t = DataHelper.GetTransactionObject(transaction);
            GeneriskIdOgCargoListe<int, EmployeeShiftPlanCargo> retVal;
            try
            {
                retVal = _shiftPlanSql.GetEmployeeShiftPlansByManager(positionList, t);
            }
            catch (Exception exc)
            {
                _log.TraceCatch("Error occurred while retrieving data.", exc);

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
            _log.TraceExit(retVal);

            return retVal;

        }
        /// <summary>
        /// Both public save methods run the same full save, including regeneration of the
        /// position's data.
        /// </summary>
        public void SaveEmployeeShiftPlans(long employeeNr, GeneriskIdOgCargoListe<int, EmployeeShiftPlanCargo> employeeShiftPlans)
        {
            SaveEmployeeShiftPlans(employeeNr, employeeShiftPlans, null);
        }
        
        public void SaveEmployeeShiftPlan(long employeeNr, GeneriskIdOgCargoListe<int, EmployeeShiftPlanCargo> employeeShiftPlans)
        {
            SaveEmployeeShiftPlans(employeeNr, employeeShiftPlans, null);
        }

        /// <summary>
        /// Saves one position's assignment list in this order: delete removed assignments, clear
        /// the generated data of changed ones over their stored interval, order by start and close
        /// open-ended predecessors, insert or update each with an audit entry, then regenerate.
        /// Clearing uses the stored interval because a changed cargo may have moved, and data on
        /// its old dates would otherwise remain. generateShiftPlanForPosition is false when a batch
        /// caller regenerates all positions once at the end.
        /// </summary>
        internal void SaveEmployeeShiftPlans(long positionId, GeneriskIdOgCargoListe<int, EmployeeShiftPlanCargo> employeeShiftPlans, ITransactionHelper transaction, bool generateShiftPlanForPosition = true)
        {
            _log.TraceEntry(positionId, employeeShiftPlans, transaction, generateShiftPlanForPosition);

            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Deletions go first; each one clears its own generated data and history in Delete
                // mode.
                DeleteEmployeeShiftPlans(employeeShiftPlans.ListSlettede().Values.ToList(), t);

                var employeeShiftPlansOrig = GetEmployeeShiftPlans(positionId, t);

                foreach (EmployeeShiftPlanCargo cargo in employeeShiftPlans)
                {
                    if (!cargo.IsNew && cargo.IsChanged)
                    {
                        if (employeeShiftPlansOrig.ContainsKey(cargo.EmployeeShiftPlanNr))
                        {
                            var origCargo = employeeShiftPlansOrig[cargo.EmployeeShiftPlanNr];
                            var endTime = origCargo.EndDate;
                            // A not-set stored end becomes the maximum date, so clearing covers
                            // every generated day from the start onwards.
                            if (endTime == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                                endTime = PublicConstants.DATETIME_MAXVALUE_FOR_WINTID();
                            DeleteEmployeeShiftPlanRelatedDataInInterval(origCargo.AnsattNr, origCargo.StartDate, endTime, t, DeletionMode.Edit);
                        }
                    }
                }

                var tmpEmployeeShiftPlanList = new List<EmployeeShiftPlanCargo>();
                foreach (EmployeeShiftPlanCargo shiftPlan in employeeShiftPlans)
                {
                    tmpEmployeeShiftPlanList.Add(shiftPlan);
                }

                var employeeShiftPlanList = tmpEmployeeShiftPlanList.OrderBy(d => d.StartDate).ToList();

                // Example: A starts on day 1 and is open-ended, and B starts on day 20, so A is
                // given an end on day 19 before either is written. The last assignment in the list
                // may stay open-ended.
                FillInEndDates(employeeShiftPlanList);

                foreach (EmployeeShiftPlanCargo cargo in employeeShiftPlanList)
                {
                    var changedData = new Dictionary<AuditLogDataKey, List<AuditLogCargoData>>();
                    var isNew = cargo.IsNew;
                    if (isNew)
                    {
                        cargo.EmployeeShiftPlanNr = _shiftPlanSql.InsertEmployeeShiftPlan(cargo, t);

                        // Get the new added data
                        changedData = cargo.GetChangesForNew();
                    }
                    else if (cargo.IsChanged)
                    {
                        _shiftPlanSql.UpdateEmployeeShiftPlan(cargo, t);

                        // Get the diff data
                        var originalShiftPlan = employeeShiftPlansOrig[cargo.EmployeeShiftPlanNr];
                        // The diff is taken against the stored copy loaded above, before any
                        // change was written.
                        changedData = cargo.AuditLogDataChanges(originalShiftPlan.GetAuditData());

                        // since the shift plan shift number is not auditable, we use this for determining the shiftplan which has been updated
                        if (!changedData.ContainsKey(AuditLogDataKey.Name))
                            changedData.Add(AuditLogDataKey.Name, new List<AuditLogCargoData>{new AuditLogCargoData(cargo.ShiftPlanNr.ToString(), cargo.ShiftPlanNr.ToString())});
                    }

                    // SaveAuditLog writes nothing for an empty data map, so an existing assignment
                    // that is neither new nor changed leaves no entry.
                    SaveAuditLog(AuditIdentity.FromPosition(positionId), (isNew ? AuditEventType.EmployeeShiftPlanCreated : AuditEventType.EmployeeShiftPlanUpdated), changedData, t);
                }

                // Recalc deviationcalendar
                if (generateShiftPlanForPosition)
                {
                    // Regeneration covers only this position and runs in the same transaction.
                    // When this method owns the transaction, a generation exception rolls back the
                    // whole save.
                    GenerateShiftPlansData(ShiftPlanGenerationSetup.ForPosition(positionId), t);
                }
            }
            catch (Exception exc)
            {
                _log.TraceCatch("Error occurred while retrieving data.", exc);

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
            _log.TraceExit();
        }

        /// <summary>
        /// Writes one entry for the target identity with the given event type; an empty data map
        /// writes nothing.
        /// </summary>
        private void SaveAuditLog(AuditIdentity targetIdentity, AuditEventType eventType, Dictionary<AuditLogDataKey, List<AuditLogCargoData>> logData, ITransactionHelper transaction)
        {
            if (logData.Any())
            {
                var auditLogCargo = AuditLogService.CreateAuditLogEntry(targetIdentity, eventType, logData);
                _auditLogService.SaveNewLogEntry(auditLogCargo, transaction);
            }
        }

        /// <summary>
        /// Fits a position's assignments into a new position interval and saves them through the
        /// full save, which also regenerates data. Starts before newStartDate move up to it. Ends
        /// past newEndDate, and open-ended assignments when the new end is set, are cut to
        /// newEndDate. Assignments starting after a set newEndDate are removed. A not-set
        /// newEndDate means the position is open-ended.
        /// </summary>
        internal void CorrectPositionsShiftPlanAssignmentsByDate(long positionId, DateTime newStartDate, DateTime newEndDate, ITransactionHelper transaction)
        {
            _log.TraceEntry(positionId, newStartDate, newEndDate, transaction);

            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                var employeeShiftPlans = GetEmployeeShiftPlans(positionId, t);

                var employeeShiftPlansToRemove = new List<int>();

                foreach (var empShiftPlan in employeeShiftPlans.Values)
                {
                    // CONSTRAINT 1. Change start date to position time frame (if before)
                    if (empShiftPlan.StartDate < newStartDate)
                        empShiftPlan.StartDate = newStartDate;

                    // CONSTRAINT 2. Change end date to position time frame (if after)
                    var isOpenEnded = empShiftPlan.IsOpenEnded;
                    var isNewEndOpendEnded = newEndDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
                    // An open-ended position is compared as DateTime.MaxValue, so no set end
                    // exceeds it and, with a not-set newEndDate, existing ends are left alone.
                    var maxTimeEndTime = newEndDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID() ? DateTime.MaxValue : newEndDate;
                    if (empShiftPlan.EndDate > maxTimeEndTime || (isOpenEnded && !isNewEndOpendEnded))
                        empShiftPlan.EndDate = newEndDate;

                    // CONSTRAINT 3. Remove empshiftplan not in position time range
                    if (empShiftPlan.StartDate > newEndDate && !isNewEndOpendEnded)
                        employeeShiftPlansToRemove.Add(empShiftPlan.EmployeeShiftPlanNr);
                }

                foreach (var empShiftPlanNrToRemove in employeeShiftPlansToRemove)
                {
                    // Removal is kept out of the loop above, which enumerates
                    // employeeShiftPlans.Values.
                    employeeShiftPlans.Remove(empShiftPlanNrToRemove);
                }

                SaveEmployeeShiftPlans(positionId, employeeShiftPlans, t);
            }
            catch (Exception exc)
            {
                _log.TraceCatch("Failure correction positons shift plan assignments by date", exc);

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
            _log.TraceExit();
        }

        /// <summary>
        /// Fills in ending dates of open ended shiftplans from the start date of the following shiftplan.
        /// </summary>
        /// <param name="employeeShiftPlanList"></param>
        private void FillInEndDates(List<EmployeeShiftPlanCargo> employeeShiftPlanList)
        {
            // Only open-ended predecessors are changed, each getting the day before the next
            // start. Assignments that already have an end date keep it, and the result depends on
            // the list being in start order.
            EmployeeShiftPlanCargo previousShiftPlan = null;
            foreach (var shiftPlan in employeeShiftPlanList)
            {
                // Ending dates needs to be filled inn upon preceeding shiftplan.
                if (previousShiftPlan != null && previousShiftPlan.IsOpenEnded)
                {
                    previousShiftPlan.EndDate = shiftPlan.StartDate.AddDays(-1);
                }

                previousShiftPlan = shiftPlan;
            }
        }

        public void DeleteEmployeeShiftPlans(List<EmployeeShiftPlanCargo> employeeShiftPlans)
        {
            DeleteEmployeeShiftPlans(employeeShiftPlans, null);
        }
        /// <summary>
        /// For each assignment, deletes the row, logs a delete entry, then clears its generated
        /// data, history included, over its interval.
        /// </summary>
        internal void DeleteEmployeeShiftPlans(List<EmployeeShiftPlanCargo> employeeShiftPlans, ITransactionHelper transaction)
        {
            _log.TraceEntry(employeeShiftPlans, transaction);

            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                foreach (EmployeeShiftPlanCargo cargo in employeeShiftPlans)
                {
                    var endTime = cargo.EndDate;

                    //Determine what interval to delete upon
                    if (endTime == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                    {
                        endTime = new DateTime(cargo.StartDate.Year + 2, 1, 1); //After this period;
                        // For an open-ended assignment the interval ends near the start of the
                        // year two years after its start year. DayOfWeek counts Sunday as 0, so 7
                        // - DayOfWeek moves to the following Sunday: a Wednesday (3) gains 4 days,
                        // while a date already on a Sunday gains a full 7.
                        endTime = endTime.AddDays(7 - (int)endTime.DayOfWeek); //up until weekend
                    }

                    _shiftPlanSql.DeleteEmployeeShiftPlan(cargo.EmployeeShiftPlanNr, t);

                    var changedData = cargo.GetChangesForDeleted();
                    SaveAuditLog(AuditIdentity.FromPosition(cargo.AnsattNr), AuditEventType.EmployeeShiftPlanDeleted, changedData, t);

                    DeleteEmployeeShiftPlanRelatedDataInInterval(cargo.AnsattNr, cargo.StartDate, endTime, t, DeletionMode.Delete);
                }
            }
            catch (Exception exc)
            {
                _log.TraceCatch("Error occurred while retrieving data.", exc);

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
            _log.TraceExit();
        }

        /// <summary>
        /// Removes what generation wrote for a position between the dates. Corrected schemas on
        /// rows that came from ShiftPlan are nulled, generated rows are deleted, and history rows
        /// go too in Delete mode. Edit mode, which SaveEmployeeShiftPlans uses for changed
        /// assignments that are saved and regenerated right after, keeps the history rows.
        /// </summary>
        internal void DeleteEmployeeShiftPlanRelatedDataInInterval(long positionId, DateTime startDate, DateTime endDate, ITransactionHelper transaction, DeletionMode mode)
        {
            _log.TraceEntry(endDate, positionId, startDate, transaction);

            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                //Nullify comingfromtype from all remaining data in future that came from shifplan (leaves corrections intact)
                if (startDate.Date < DateTime.Today.Date) //if in future, no reason to do this - is performance driving query
                {
                    _ansattSqlDb.SetAnsattDatoCorrectedSchemasToNullInIntervalForComingFrom(positionId, startDate, endDate, ComingFromTypeEnum.ShiftPlan, t);
                }

                //Delete all remaining data in range that came from shiftplan, optionally only affecting future (as opposed to the corrected schemas, which only leaves data in the future), as all else is managed by the shiftplan!
                _ansattSqlDb.DeletePositionTimeDataDeviationCalendar(positionId, startDate, endDate, t, true, ComingFromTypeEnum.ShiftPlan);
                
                if (mode == DeletionMode.Delete)
                {
                    _ansattSqlDb.DeleteEmployeeTimeDataFromEmployeeDeviationCalendarHistory(startDate, endDate, t, positionId, ComingFromTypeEnum.ShiftPlan);
                }
            }
            catch (Exception exc)
            {
                _log.TraceCatch("Error occurred while retrieving data.", exc);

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
        /// Replaces a scheme when an entry for this holiday type has it as FraSkjemaNr; mustering
        /// and production schemes are matched separately against the same entries. Entries are
        /// applied in list order to the current values, so A→B followed by B→C turns A into C,
        /// while the reverse order stops at B.
        /// </summary>
        private void UpdateDeviationCargoSchemesFromHolidayShiftProfiles(ref AnsattAvvikKalenderCargo deviationCargo, List<KalHellidagsprofilSkiftCargo> holidayProfilesList, int holidayTypeId)
        {
            foreach (var entry in holidayProfilesList)
            {

                if (entry.HellTyperType == holidayTypeId && entry.FraSkjemaNr == deviationCargo.MSkjemaNr) //We have found our entry and is the correct mustering scheme
                    deviationCargo.MSkjemaNr = entry.TilSkjemaNr;

                if (entry.HellTyperType == holidayTypeId && entry.FraSkjemaNr == deviationCargo.PSkjemaNr) //We have found our entry and is the correct production scheme
                    deviationCargo.PSkjemaNr = entry.TilSkjemaNr;
            }
        }
        #endregion
        #region Methods for validating shift plan

        public List<ShiftPlanFailureResult> ValidateShiftPlanAssignments(long positionId, GeneriskIdOgCargoListe<int, EmployeeShiftPlanCargo> shiftplanEmployeesList, bool bypassOptionalValidations)
        {
            return ValidateShiftPlanAssignments(positionId, shiftplanEmployeesList, bypassOptionalValidations, null);
        }

        /// <summary>
        /// Validates one position's assignments and returns validation failures as results instead
        /// of throwing them. An empty or null list returns an empty result without reading
        /// anything. The employee owning the position is loaded to build the user message, and the
        /// position's cargo supplies the dates, working percentage and week hours for the checks.
        /// </summary>
        internal List<ShiftPlanFailureResult> ValidateShiftPlanAssignments(long positionId, GeneriskIdOgCargoListe<int, EmployeeShiftPlanCargo> shiftplanEmployeesList, bool bypassOptionalValidations, ITransactionHelper transaction)
        {
            _log.TraceEntry(shiftplanEmployeesList, bypassOptionalValidations, transaction);

            var t = DataHelper.GetTransactionObject(transaction);

            var exceptions = new List<ShiftPlanFailureResult>();
            try
            {
                if (shiftplanEmployeesList.IsNullOrEmpty())
                    return exceptions;

                var positionIdList = new List<long> { positionId };

                EmployeeService employeeService = new EmployeeService();
                var employeeMap = employeeService.GetEmployeeCargosWithPositionsFromListOfPositionIds(positionIdList, null, transaction: t);

                var positionCargoMap = employeeMap.Values
                    .SelectMany(x => x.AllPositions)
                    .Where(x => positionIdList.Contains(x.PositionId))
                    .ToDictionary(x => x.PositionId, x => x);

                exceptions = ValidateEmployeeShiftPlansAndReturnFailedResults(positionId, shiftplanEmployeesList, employeeMap, positionCargoMap, bypassOptionalValidations, t);

                _log.TraceExit(exceptions);
                return exceptions;
            }
            catch (Exception exc)
            {
                _log.TraceCatch("Failure validating shift plan assignments", exc);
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
        ///     Validates that the assigned shiftplans are valid for the current employee.
        /// 
        ///     There must be no overlapping ranges of valid up to dates btw them.
        ///     The range must be inside the position time range.
        /// </summary>
        private List<ShiftPlanFailureResult> ValidateEmployeeShiftPlansAndReturnFailedResults(
            long positionId,
            GeneriskIdOgCargoListe<int, EmployeeShiftPlanCargo> shiftplanEmployeesList,
            Dictionary<int, EmployeeCargo> employeeMap,
            Dictionary<long, EmployeePositionCargo> positionCargoMap,
            bool bypassOptionalValidations,
            ITransactionHelper t)
        {
            List<ShiftPlanFailureResult> exceptions = new List<ShiftPlanFailureResult>();
            // positionCargoMap is a Dictionary indexed directly, so a position id missing from the
            // loaded employee data throws KeyNotFoundException out of the validation.
            var employeePosition = positionCargoMap[positionId];

            try
            {
                var dictToValidate = shiftplanEmployeesList;
                
                // Only AggregateException, the form ValidateEmployeeShiftPlans uses for its
                // collected errors, is turned into results; any other exception propagates to the
                // caller.
                ValidateEmployeeShiftPlans(employeePosition, dictToValidate, t, bypassOptionalValidations: bypassOptionalValidations);
            }
            catch (AggregateException exc)
            {
                foreach (Exception innerExc in exc.InnerExceptions)
                {
                    var employeeCargo = employeeMap[employeePosition.EmployeeId];
                    // AML failures are recognized by their ErrorCode and get null UserInfo; other
                    // failures get the employee name, the position description and the message. An
                    // AML message that was already added is not added again.
                    var isAmlError = innerExc is ValidationException && ((WinTidApplicationException)innerExc).ErrorCode == "ShiftPlan - AML validation failure";
                    var userInfo = isAmlError ? null : employeeCargo.Name + " (" + WinTid.Position + " " + employeePosition.SanitizedPositionDescription + ") - " + innerExc.Message;

                    //Only add the result if it is not already added, duplicate AML validations - only need to see them once
                    bool amlValidationErrorAlreadyAdded = isAmlError && exceptions.Any(x => x.UserInfo == null && x.FailedException.Message == innerExc.Message && x.FailedException is ValidationException && ((WinTidApplicationException)x.FailedException).ErrorCode == "ShiftPlan - AML validation failure");

                    if (amlValidationErrorAlreadyAdded) continue;

                    // The result is tied to the first new assignment, otherwise to the first
                    // changed one, otherwise to the first of all, since Union keeps first-seen
                    // order.
                    var failedPosition = shiftplanEmployeesList.ListNye().Union(shiftplanEmployeesList.ListEndrede().Values).Union(shiftplanEmployeesList.Values).FirstOrDefault();

                    var failedShiftPlanAssignmentResult = new ShiftPlanFailureResult(innerExc, failedPosition, userInfo);

                    exceptions.Add(failedShiftPlanAssignmentResult);
                }
            }

            return exceptions;
        }

        public void ValidateEmployeeShiftPlans(EmployeePositionCargo position, GeneriskIdOgCargoListe<int, EmployeeShiftPlanCargo> employeeShiftPlans, bool bypassOptionalValidations = false)
        {
            ValidateEmployeeShiftPlans(position, employeeShiftPlans, null, null, bypassOptionalValidations);
        }   
        /// <summary>
        /// Collects every problem instead of stopping at the first one. After the transaction is
        /// finalized, all problems are thrown together as one AggregateException whose message
        /// holds the count and a text summary; a transaction this method owns is therefore not
        /// aborted by validation errors. Full checks run for new or changed assignments, or for all
        /// of them when the position itself changed; unchanged ones take part only in the overlap
        /// check.
        /// </summary>
        internal void ValidateEmployeeShiftPlans(EmployeePositionCargo position, GeneriskIdOgCargoListe<int, EmployeeShiftPlanCargo> employeeShiftPlans, ITransactionHelper transaction, GeneriskIdOgCargoListe<int, ShiftPlanCargo> shiftPlanList = null, bool bypassOptionalValidations = false)
        {
            _log.TraceEntry(position, employeeShiftPlans, transaction, shiftPlanList, bypassOptionalValidations);

            var t = DataHelper.GetTransactionObject(transaction);
            List<ValidationException> exceptions = new List<ValidationException>();
            StringBuilder sb = new StringBuilder();
            int errCount = 0;
            try
            {
                var lockOutside = _baseDataService.IsPositionHistoryEnabled(t);
                var isWeaSelectionActivated = IsWeaSelectionActivated(t);
                Dictionary<DateTime, DateTime> previousDates = new Dictionary<DateTime, DateTime>();
                bool dateExceptionAdded = false;

                // Plans with rows are loaded once per call unless the caller supplies them; they
                // are indexed by each assignment's plan number to read the week count and the AML
                // setup.
                shiftPlanList = shiftPlanList ?? GetAllShiftPlansWithRows(t);

                var checkedShiftPlanDictionary = new Dictionary<int, CycleWorkHours>();

                foreach (EmployeeShiftPlanCargo cargo in employeeShiftPlans)
                {
                    if (cargo.IsNew || cargo.IsChanged || position.IsChanged)
                    {
                        if (lockOutside)
                        {
                            // Applied only when position history is enabled: the assignment must
                            // start on or after the position start and, when the position has a
                            // set end, must not end after it.
                            if (cargo.StartDate < position.StartDate || ((cargo.EndDate > position.EndDate) && position.EndDate != PublicConstants.DATETIME_MINVALUE_FOR_WINTID()))
                            {
                                errCount++;
                                sb.AppendLine("Message: ShiftPlan isn't between position time range");
                                exceptions.Add(new ValidationException(WinTid.WinTidBM_FravaerSjekkDateNotWithinPositionTimeFrame));
                            }
                        }

                        ValidationResults results = Validation.Validate(cargo);
                        if (!results.IsValid)
                        {
                            foreach (var result in results)
                            {
                                errCount++;
                                sb.AppendLine("Key: " + result.Key + ", Message: " + result.Message);
                                exceptions.Add(new ValidationException(string.Format("Key: {0}, Message: {1}", result.Key, result.Message)) { LocalizedMessage = result.Message });
                            }
                        }

                        // WeekNr may not exceed the plan's NumberOfWeeks and may not be unset; for
                        // example, week 3 on a 2-week plan fails.
                        if ((shiftPlanList[cargo.ShiftPlanNr].NumberOfWeeks < cargo.WeekNr) || cargo.WeekNr == NUMERIC_KEY_NOT_SET_VALUE)
                        {
                            errCount++;
                            sb.AppendLine(string.Format("Key: {0}, Message: {1}", "WeekNr", "Wrong WeekNr"));
                            exceptions.Add(new ValidationException(string.Format("Key: {0}, Message: {1}", "WeekNr", "Wrong WeekNr")) { ResourceName = "Validation_WrongWeekNr" });
                        }

                        // The overlap error is added only once per call. The assignment that first
                        // triggers it is not recorded in previousDates, while later overlapping
                        // ones are.
                        var isDateOppa = ValidateShiftPlanDates(cargo.StartDate, cargo.EndDate, previousDates);

                        if (!dateExceptionAdded && isDateOppa)
                        {
                            errCount++;
                            dateExceptionAdded = true;
                            sb.AppendLine(string.Format("Message: {0}", "The shiftplan list cannot contain elements that overlap with other elements dates"));
                            exceptions.Add(new ValidationException(WinTid.Validation_ShiftPlan_OverlappingDatesNotAllowed));
                        }
                        else if (!previousDates.ContainsKey(cargo.StartDate))
                        {
                            previousDates.Add(cargo.StartDate, cargo.EndDate);
                        }

                        if (!bypassOptionalValidations)
                        {
                            try
                            {
                                // Cycle hours are fetched once per plan number and cached in
                                // checkedShiftPlanDictionary across all assignments in the call. A
                                // mismatch becomes one collected error.
                                ValidateShiftPlanAgainstCycleHours(cargo, position, ref checkedShiftPlanDictionary, t);
                            }
                            catch (ValidationException exc)
                            {
                                exceptions.Add(exc);
                                errCount++;
                                sb.AppendLine("Message: Cycle hours mismatch");
                            }
                        }

                        //check if it is activated
                        if (isWeaSelectionActivated && !bypassOptionalValidations)
                        {
                            // Runs only when IsWeaSelectionActivated is true and optional checks
                            // are not bypassed. A plan with AmlSetupId -1 gets an error, and the
                            // plan's rows are checked against the AML rules. The rule check
                            // repeats for each assignment of the same plan, so the same messages
                            // can appear several times; callers keep one of each.
                            if (shiftPlanList[cargo.ShiftPlanNr].AmlSetupId == -1)
                            {
                                errCount++;
                                sb.AppendLine("Message: AML Configuration not selected");
                                exceptions.Add(new ValidationException(WinTid.AMLConfigurationMissingForShiftPlan) { ErrorCode = "ShiftPlan - AML validation failure" });
                            }
                            try
                            {
                                ValidateShiftPlanAgainstAMLRules(shiftPlanList[cargo.ShiftPlanNr], t);
                            }
                            catch (AggregateException exc)
                            {
                                errCount++;
                                sb.AppendLine("Message: AML rules broken by shift plan");
                                exceptions.AddRange(exc.InnerExceptions.Select(x => (ValidationException)x).ToList());
                            }
                        }
                    }
                    else
                    {
                        //The item is not new or updated, insert it.
                        if (!previousDates.ContainsKey(cargo.StartDate))
                        {
                            // An unchanged assignment whose start date is already recorded counts
                            // as overlapping. Other overlaps with unchanged assignments are found
                            // only when a new or changed assignment is checked against them.
                            previousDates.Add(cargo.StartDate, cargo.EndDate);
                        }
                        else if (!dateExceptionAdded)
                        {
                            errCount++;
                            dateExceptionAdded = true;
                            sb.AppendLine(string.Format("Message: {0}", "The shiftplan list cannot contain elements that overlap with other elements dates"));
                            exceptions.Add(new ValidationException(WinTid.Validation_ShiftPlan_OverlappingDatesNotAllowed));
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                _log.TraceCatch("Error occurred while retrieving data.", exc);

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

            // Thrown after the finally block, so the transaction is already finalized when
            // validation errors are raised.
            if (errCount > 0) throw new AggregateException(string.Format("ShiftPlan contains {0} validation errors, and has not been saved. Errors:\n{1}", errCount, sb.ToString()), exceptions);

            _log.TraceExit();
        }

        /// <summary>
        /// Runs every check on each assignment regardless of IsNew or IsChanged, so unchanged
        /// assignments are validated too. With position history enabled, an assignment fails the
        /// range check when it starts before the position, or when the position has a set end and
        /// the assignment is open-ended or ends after it. Errors are collected and thrown as one
        /// AggregateException after the transaction is finalized.
        /// </summary>
        internal void ValidateEmployeeShiftPlansOld(EmployeePositionCargo position, GeneriskIdOgCargoListe<int, EmployeeShiftPlanCargo> employeeShiftPlans, ITransactionHelper transaction, GeneriskIdOgCargoListe<int, ShiftPlanCargo> shiftPlanList = null, bool bypassOptionalValidations = false)
        {
            _log.TraceEntry(position, employeeShiftPlans, transaction, shiftPlanList, bypassOptionalValidations);

            var t = DataHelper.GetTransactionObject(transaction);
            List<ValidationException> exceptions = new List<ValidationException>();
            StringBuilder sb = new StringBuilder();
            int errCount = 0;
            try
            {
                var lockOutside = _baseDataService.IsPositionHistoryEnabled(t);
                var isWeaSelectionActivated = IsWeaSelectionActivated(t);
                Dictionary<DateTime, DateTime> previousDates = new Dictionary<DateTime, DateTime>();
                bool dateExceptionAdded = false;

                shiftPlanList = shiftPlanList ?? GetAllShiftPlansWithRows(t);

                var checkedShiftPlanDictionary = new Dictionary<int, CycleWorkHours>();

                foreach (EmployeeShiftPlanCargo cargo in employeeShiftPlans)
                {
                    if (lockOutside)
                    {
                        if (cargo.StartDate < position.StartDate || (cargo.IsOpenEnded && position.EndDate != PublicConstants.DATETIME_MINVALUE_FOR_WINTID()) || ((cargo.EndDate > position.EndDate) && position.EndDate != PublicConstants.DATETIME_MINVALUE_FOR_WINTID()))
                        {
                            errCount++;
                            sb.AppendLine("Message: ShiftPlan isn't between position time range");
                            exceptions.Add(new ValidationException(WinTid.WinTidBM_FravaerSjekkDateNotWithinPositionTimeFrame));
                        }
                    }

                    ValidationResults results = Validation.Validate(cargo);
                    if (!results.IsValid)
                    {
                        foreach (var result in results)
                        {
                            errCount++;
                            sb.AppendLine("Key: " + result.Key + ", Message: " + result.Message);
                            exceptions.Add(new ValidationException(string.Format("Key: {0}, Message: {1}", result.Key, result.Message)) { LocalizedMessage = result.Message });
                        }
                    }

                    if ((shiftPlanList[cargo.ShiftPlanNr].NumberOfWeeks < cargo.WeekNr) || cargo.WeekNr == NUMERIC_KEY_NOT_SET_VALUE)
                    {
                        errCount++;
                        sb.AppendLine(string.Format("Key: {0}, Message: {1}", "WeekNr", "Wrong WeekNr"));
                        exceptions.Add(new ValidationException(string.Format("Key: {0}, Message: {1}", "WeekNr", "Wrong WeekNr")) { ResourceName = "Validation_WrongWeekNr" });
                    }

                    var isDateOppa = ValidateShiftPlanDates(cargo.StartDate, cargo.EndDate, previousDates);

                    if (!dateExceptionAdded && isDateOppa)
                    {
                        errCount++;
                        dateExceptionAdded = true;
                        sb.AppendLine(string.Format("Message: {0}", "The shiftplan list cannot contain elements that overlap with other elements dates"));
                        exceptions.Add(new ValidationException(WinTid.Validation_ShiftPlan_OverlappingDatesNotAllowed));
                    }
                    else if (!previousDates.ContainsKey(cargo.StartDate))
                    {
                        previousDates.Add(cargo.StartDate, cargo.EndDate);
                    }

                    if (!bypassOptionalValidations)
                    {
                        try
                        {
                            ValidateShiftPlanAgainstCycleHours(cargo, position, ref checkedShiftPlanDictionary, t);
                        }
                        catch (ValidationException exc)
                        {
                            exceptions.Add(exc);
                            errCount++;
                            sb.AppendLine("Message: Cycle hours mismatch");
                        }
                    }

                    //check if it is activated
                    if (isWeaSelectionActivated && !bypassOptionalValidations)
                    {
                        if (shiftPlanList[cargo.ShiftPlanNr].AmlSetupId == -1)
                        {
                            errCount++;
                            sb.AppendLine("Message: AML Configuration not selected");
                            exceptions.Add(new ValidationException(WinTid.AMLConfigurationMissingForShiftPlan) { ErrorCode = "ShiftPlan - AML validation failure" });
                        }
                        try
                        {
                            ValidateShiftPlanAgainstAMLRules(shiftPlanList[cargo.ShiftPlanNr], t);
                        }
                        catch (AggregateException exc)
                        {
                            errCount++;
                            sb.AppendLine("Message: AML rules broken by shift plan");
                            exceptions.AddRange(exc.InnerExceptions.Select(x => (ValidationException)x).ToList());
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                _log.TraceCatch("Error occurred while retrieving data.", exc);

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

            if (errCount > 0) throw new AggregateException(string.Format("ShiftPlan contains {0} validation errors, and has not been saved. Errors:\n{1}", errCount, sb.ToString()), exceptions);

            _log.TraceExit();
        }

        /// <summary>
        /// Checks that the shift plan exists in the cycle hours map, fetches it if not.
        /// Validates the cycle hours with the current shiftplans
        /// </summary>
        private void ValidateShiftPlanAgainstCycleHours(EmployeeShiftPlanCargo cargo, EmployeePositionCargo position, ref Dictionary<int, CycleWorkHours> shiftPlanHoursMap, ITransactionHelper t)
        {
            // Null results are cached as well, so a plan without cycle hours is read once and then
            // skipped.
            CycleWorkHours workHours;
            if (!shiftPlanHoursMap.ContainsKey(cargo.ShiftPlanNr))
            {
                workHours = _shiftPlanSql.GetShifPlanCycleHours(cargo.ShiftPlanNr, t);
                shiftPlanHoursMap.Add(cargo.ShiftPlanNr, workHours);
            }
            else
            {
                workHours = shiftPlanHoursMap[cargo.ShiftPlanNr];
            }

            if (workHours == null) return;

            // A mismatch surfaces as the ValidationException the caller collects. The code
            // PositionShiftPlanMismatch passed here is one of the two codes
            // HandleValidationErrorsThrowOnAnyCriticalError lets through.
            workHours.ValidateAverageHoursOfPositionAgainstCycleHours(position.WorkingPercentage, position.WeekWorkHours, cargo.ShiftPlanNr,
                WinTid.PositionShiftPlanMismatch, "PositionShiftPlanMismatch");
        }

        public void ValidateShiftPlanAgainstAMLRules(ShiftPlanCargo shiftPlan)
        {
            ValidateShiftPlanAgainstAMLRules(shiftPlan, null);
        }

        /// <summary>
        /// Checks a copy of the plan's rows with Time set to "00:00", so the plan's own rows are
        /// not modified; null rows give an empty cycle. Each distinct issue becomes a
        /// ValidationException tagged with the AML failure ErrorCode, and they are thrown together
        /// as an AggregateException that callers unpack.
        /// </summary>
        internal void ValidateShiftPlanAgainstAMLRules(ShiftPlanCargo shiftPlan, ITransactionHelper transaction)
        {
            _log.TraceEntry(shiftPlan, transaction);

            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                //Copy cycleDays
                var cycleDays = shiftPlan.ShiftPlanRows?.Select(x => new CycleDay { DayNr = x.DayNr, MusteringScheme = x.MusteringScheme, ProductionScheme = x.ProductionScheme, Time = "00:00" }).ToList() ?? new List<CycleDay>();

                var amlAnalysisResult =
                    _cycleAMLValidator.ValidateCycleAgainstAmlSetup(cycleDays, shiftPlan.AmlSetupId, t);

                // With no analysis results the method returns normally; the catch below logs and
                // rethrows the aggregate like any other failure.
                if (amlAnalysisResult.Count > 0)
                {
                    throw new AggregateException(amlAnalysisResult.SelectMany(x => x.ValidationIssues).Distinct()
                        .Select(x =>
                        {
                            var exc = new ValidationException(x);
                            exc.ErrorCode = "ShiftPlan - AML validation failure";
                            return exc;
                        }));
                }

                _log.TraceExit();
            }
            catch (Exception exc)
            {
                _log.TraceCatch("Failure validating shift plan for aml", exc);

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
        #endregion
        #region Methods used to save multiple ShiftPlan data

        public List<ShiftPlanFailureResult> SaveShiftPlanAssignmentsWithoutValidation(List<EmployeeShiftPlanCargo> shiftplanEmployeesList)
        {
            return SaveShiftPlanAssignmentsWithoutValidation(shiftplanEmployeesList, null);
        }
        /// <summary>
        /// Saves assignments grouped by position, merging each group into that position's stored
        /// assignments first. Each position is saved on its own: a failure becomes a
        /// ShiftPlanFailureResult for the group's first cargo, and the next position is still
        /// saved. Generation runs once at the end for the collected positions, not once per
        /// position.
        /// </summary>
        internal List<ShiftPlanFailureResult> SaveShiftPlanAssignmentsWithoutValidation(List<EmployeeShiftPlanCargo> shiftPlanEmployeesList, ITransactionHelper transaction)
        {
            _log.TraceEntry(shiftPlanEmployeesList, transaction);

            var t = DataHelper.GetTransactionObject(transaction);
            var exceptions = new List<ShiftPlanFailureResult>();
            try
            {
                var positionIds = shiftPlanEmployeesList.Select(x => x.AnsattNr).ToList();

                var allAssignedShiftPlans = GetEmployeeShiftPlansByPositionList(positionIds, t);
                var positionIdsToGenerateDataFor = new List<long>();
                foreach (var grp in shiftPlanEmployeesList.GroupBy(x => x.AnsattNr))
                {
                    try
                    {
                        var returnObj = GetChangedPositionsShiftPlanMap(grp.Key, grp.ToList(), allAssignedShiftPlans);
                        SaveEmployeeShiftPlans(grp.Key, returnObj, t, false);
                        // The merged map includes stored assignments, so any position with at
                        // least one assignment, stored or submitted, is regenerated.
                        if (returnObj.Count > 0)
                        {
                            if (!positionIdsToGenerateDataFor.Contains(grp.Key))
                            {
                                positionIdsToGenerateDataFor.Add(grp.Key);
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        exceptions.Add(new ShiftPlanFailureResult(exc, grp.FirstOrDefault(), null));
                    }
                }

                //Generate only for the positions that have shift plan assignments
                if (positionIdsToGenerateDataFor.Count > 0)
                {
                    GenerateShiftPlansData(ShiftPlanGenerationSetup.AllSetupsCompleteForPositionIds(positionIdsToGenerateDataFor), t);
                }

                _log.TraceExit(exceptions);
                return exceptions;
            }
            catch (Exception exc)
            {
                _log.TraceCatch("Error occurred while retrieving data.", exc);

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
        /// Checks if positionid is found in the dictionary, if it is, compare them both, else,
        /// add new items in the list view map.  
        /// </summary>
        public GeneriskIdOgCargoListe<int, EmployeeShiftPlanCargo> GetChangedPositionsShiftPlanMap(long positionId, List<EmployeeShiftPlanCargo> positionShiftPlanList, GeneriskIdOgCargoListe<int, EmployeeShiftPlanCargo> list)
        {
            // Starts from the position's stored assignments in list, adds new cargos, and copies
            // the dates, week and plan number of changed cargos onto the stored cargo instances.
            // Those instances are shared with list, so the caller's list sees the copied values
            // too. Cargos that are neither new nor changed only produce a debug line.
            var returnObj = new GeneriskIdOgCargoListe<int, EmployeeShiftPlanCargo>(list.Values.Where(x => x.AnsattNr == positionId).ToDictionary(x => x.EmployeeShiftPlanNr, x => x), allowAllItems: false);
            foreach (var shiftPlanCargo in positionShiftPlanList)
            {
                if (shiftPlanCargo.IsNew)
                {
                    returnObj.Add(shiftPlanCargo.EmployeeShiftPlanNr, shiftPlanCargo);
                }
                else if (shiftPlanCargo.IsChanged)
                {
                    var toChange = returnObj[shiftPlanCargo.EmployeeShiftPlanNr];
                    toChange.EndDate = shiftPlanCargo.EndDate;
                    toChange.StartDate = shiftPlanCargo.StartDate;
                    toChange.WeekNr = shiftPlanCargo.WeekNr;
                    toChange.ShiftPlanNr = shiftPlanCargo.ShiftPlanNr;
                }
                else
                {
                    _log.Debug("A shift plan assignment that is not new and not changed - should probably be ignored...");
                }
            }

            return returnObj;
        }

        public GeneriskIdOgCargoListe<int, ShiftPlanCargo> GetAllShiftPlansWitRows()
        {
            return GetAllShiftPlansWithRows(null);
        }

        /// <summary>
        /// Loads every plan together with its rows in one SQL call; validation and generation use
        /// the result as a lookup by plan number.
        /// </summary>
        internal GeneriskIdOgCargoListe<int, ShiftPlanCargo> GetAllShiftPlansWithRows(ITransactionHelper transaction)
        {
            _log.TraceEntry(transaction);

            var t = DataHelper.GetTransactionObject(transaction);
            GeneriskIdOgCargoListe<int, ShiftPlanCargo> retVal;
            try
            {
                retVal = _shiftPlanSql.GetAllShiftPlansWithRows(t);
            }
            catch (Exception exc)
            {
                _log.TraceCatch("Error occurred while retrieving data.", exc);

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
            _log.TraceExit(retVal);
            return retVal;
        }

        public bool IsWeaSelectionActivated()
        {
            return IsWeaSelectionActivated(null);
        }

        /// <summary>
        /// True only when the system value for land is exactly "norge"; the comparison is
        /// case-sensitive.
        /// </summary>
        internal bool IsWeaSelectionActivated(ITransactionHelper transaction)
        {
            _log.TraceEntry(transaction);

            var t = DataHelper.GetTransactionObject(transaction);
            bool retVal;
            try
            {
                retVal = _baseDataService.HentWTSystemVerdi(wtSystemNokkelEnum.land, t) == "norge";
            }
            catch (Exception exc)
            {
                _log.TraceCatch("Error occurred while retrieving data.", exc);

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
            _log.TraceExit(retVal);
            return retVal;
        }
        #endregion

        #region Avviad taging 

        public void RepopulateAnsattAvvikDependingEmployeesShiftPlans(List<long> positionIds, DateTime fromDate, DateTime endDate)
        {
            RepopulateAnsattAvvikDependingEmployeesShiftPlans(positionIds, fromDate, endDate, transaction: null);
        }

        /// <summary>
        /// Regenerates complete data for the given positions, limited to fromDate through endDate
        /// by adding date filtering to the setup. That filter then bounds the start dates, the end
        /// dates and the data load window.
        /// </summary>
        internal void RepopulateAnsattAvvikDependingEmployeesShiftPlans(List<long> positionIds, DateTime fromDate, DateTime endDate, ITransactionHelper transaction)
        {
            _log.TraceEntry(positionIds, fromDate, endDate, transaction);

            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                var setup = ShiftPlanGenerationSetup.AllSetupsCompleteForPositionIds(positionIds);
                setup.IntegrateDateFiltering(fromDate, endDate);

                GenerateShiftPlansData(setup, t);

                _log.TraceExit();
            }
            catch (Exception exc)
            {
                _log.TraceCatch("Error occurred while retrieving data.", exc);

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

        #endregion

        #region Method returning availability for each day

        public Dictionary<string, Availability> GetEmployeeAvailabilityInTimeRange(DateTime startTime, DateTime endTime, int departmentId)
        {
            return GetEmployeeAvailabilityInTimeRange(startTime, endTime, new List<int> { departmentId }, null);
        }

        private void AddDateKeyToAvailabilityIfNotExisting(Dictionary<string, Availability> currentDictionary, string keyToCheck)
        {
            if (!currentDictionary.ContainsKey(keyToCheck))
            {
                currentDictionary.Add(keyToCheck, new Availability());
            }
        }

        [Log]
        internal Dictionary<string, Availability> GetEmployeeAvailabilityInTimeRange(DateTime startTime, DateTime endTime, List<int> departmentIds, ITransactionHelper transaction)
        {
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The shift loop below addresses this map with date keys formatted yyyy-MM-dd,
                // adding a key whenever a shift falls on a date that is missing.
                var availabilities = _shiftPlanSql.GetEmployeeAvailabilityInTimeRange(startTime, endTime, departmentIds, t);

                var shiftService = new ShiftService.ShiftService();
                var employeeService = new EmployeeService();

                var shifts = shiftService.ListPublishedShifts(startTime, endTime, t).Where(x => x.Type == ShiftTypeEnum.PrimaryShift).ToList();
                // The positions holding an approved request are loaded once, so each shift can
                // look up the department of its approved position.
                var approvedShiftsPositionIds = shifts.Where(x => x.IsApproved).Select(x => x.Requests.First(y => y.IsApproved).PositionId).Distinct().ToList();

                var empPosMap = employeeService.ListPositionsByPositionIdsOrAll(approvedShiftsPositionIds, t, false);

                foreach (var shift in shifts)
                {
                    try
                    {
                        var dateStr = shift.Date.ToString("yyyy-MM-dd");
                        if (departmentIds.Contains(shift.DepartmentId))
                        {
                            // Approved shifts in a requested department mark the approved position
                            // as planned on that date. Substitution is checked before extra, so a
                            // shift flagged as both counts only as a substitution.
                            if (shift.IsApproved)
                            {
                                var posId = shift.Requests.First(x => x.IsApproved).PositionId;
                                var avai = new Availability.PositionAvailability() { IsPlanned = true, IsAbsent = false, IsSick = false };
                                if (shift.IsSubstitutionShift)
                                {
                                    AddDateKeyToAvailabilityIfNotExisting(availabilities, dateStr);
                                    availabilities[dateStr].ApprovedSubstitutionShiftCount++;
                                    availabilities[dateStr].Positions[posId] = avai;
                                }
                                else if (shift.IsExtraShift)
                                {
                                    AddDateKeyToAvailabilityIfNotExisting(availabilities, dateStr);
                                    availabilities[dateStr].ApprovedExtraShiftCount++;
                                    availabilities[dateStr].Positions[posId] = avai;
                                }

                                // A position from another department working a shift here is added
                                // to Planned for that date.
                                var posDeptId = GetEmployeeDepartmentIdFromPosition(shift, empPosMap);
                                if (posDeptId != int.MinValue && posDeptId != shift.DepartmentId)
                                {
                                    AddDateKeyToAvailabilityIfNotExisting(availabilities, dateStr);
                                    availabilities[dateStr].Planned++;
                                    availabilities[dateStr].Positions[posId] = avai;
                                }
                            }
                            else
                            {
                                // Pending shifts that are extra and not substitution count as
                                // pending extra. Anything else, including an ordinary shift,
                                // counts as pending substitution.
                                if (!shift.IsSubstitutionShift && shift.IsExtraShift)
                                {
                                    AddDateKeyToAvailabilityIfNotExisting(availabilities, dateStr);
                                    availabilities[dateStr].PendingExtraShiftCount++;
                                }
                                else if (shift.IsSubstitutionShift || !shift.IsExtraShift) //theoretically the !shift.IsExtraShift should not be needed.. just to be certainly as old logic was initialized this way
                                {
                                    AddDateKeyToAvailabilityIfNotExisting(availabilities, dateStr);
                                    availabilities[dateStr].PendingSubstitutionShiftCount++;
                                }
                            }
                        }
                        else //not in correct department
                        {
                            // A shift in another department matters only when its approved
                            // position belongs to a requested department. If that position is
                            // listed for the date, it is removed and Planned is decreased by one.
                            var posDeptId = GetEmployeeDepartmentIdFromPosition(shift, empPosMap);
                            if (posDeptId == int.MinValue || !departmentIds.Contains(posDeptId))
                            {
                                continue;
                            }

                            if (shift.IsApproved)
                            {
                                var posId = shift.Requests.First(x => x.IsApproved).PositionId;
                                if (availabilities.ContainsKey(dateStr) && availabilities[dateStr].Positions.ContainsKey(posId))
                                {
                                    availabilities[dateStr].Planned--;
                                    availabilities[dateStr].Positions.Remove(shift.Requests.First(x => x.IsApproved).PositionId);
                                }
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        // A failing shift is logged and the loop moves on to the next shift.
                        _log.TraceCatch($"Failure correcting employee availability data for shiftid {shift.ShiftId}", exc);
                    }
                }

                //Find the ones where people are sick or holding another position, that are not planned - recheck if they are planned
                var notPlannedPositionIds = availabilities.Values.SelectMany(x => x.Positions).Distinct().Select((x, y) => x.Key).ToList();
                // Position ids are gathered from every date's map. A position not yet planned on a
                // date is marked planned when the shift service reports it assigned to a primary
                // shift on that same date.
                if (notPlannedPositionIds.Count > 0)
                {
                    var group = shiftService.CheckIfPositionsAreAssignedToShiftsOnDate(notPlannedPositionIds, startTime, endTime, t, ShiftTypeEnum.PrimaryShift);

                    foreach (var date in availabilities)
                    {
                        //checking that the shiftGroup is a valid date
                        var posIds = group.Where(x => x.Value.Date == date.Value.Date).Select(x => x.Key).ToList();
                        if (posIds.Count == 0) continue;

                        foreach (var employee in date.Value.Positions.Where(x => x.Value.IsPlanned == false))
                        {
                            if (posIds.Contains(employee.Key))
                            {
                                employee.Value.IsPlanned = true;
                            }
                        }
                    }
                }

                return availabilities;
            }
            catch
            {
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
        /// Returns the department of the shift's approved position. It returns int.MinValue when
        /// there is no approved request or the position is missing from empPosMap, where First
        /// throws and the exception is logged. Callers treat int.MinValue as unknown.
        /// </summary>
        private int GetEmployeeDepartmentIdFromPosition(PublishedShiftCargo shift, List<EmployeePositionCargo> empPosMap)
        {
            var approvedRequestCargo = shift?.Requests?.FirstOrDefault(x => x.IsApproved);
            if (approvedRequestCargo == null) return int.MinValue;

            var posDeptId = int.MinValue;
            try
            {
                posDeptId = empPosMap.First(x => x.PositionId == approvedRequestCargo.PositionId).DepartmentId;
            }
            catch (Exception exc)
            {
                _log.TraceCatch("Failure getting employee department id from employee position cargo", exc);
            }

            return posDeptId;
        }
        #endregion

        /// <summary>
        /// Returns true when the new range overlaps any range in previousDates; a not-set end means
        /// open-ended. For an open-ended new range, any open-ended previous range, or any previous
        /// end on or after the new start, counts as an overlap. For a closed range, an open-ended
        /// previous range starting on or before the new end overlaps, as does any previous start or
        /// end inside the new range, or a new start or end inside a previous range.
        /// </summary>
        public bool ValidateShiftPlanDates(DateTime startDate, DateTime endDate, Dictionary<DateTime, DateTime> previousDates)
        {
            var exceptionDatesFound = false;

            bool endDateIsWintidMinValue = false;
            bool exceptionOpenEnded = false;

            bool classicValidation = false;
            bool exceptionClassic = false;
            bool exceptionValueInsideRange = false;

            var sortedPreviousDates = previousDates.OrderBy(kvp => kvp.Key);

            if (endDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
            {
                endDateIsWintidMinValue = sortedPreviousDates.Any(p => p.Value == PublicConstants.DATETIME_MINVALUE_FOR_WINTID());
                exceptionOpenEnded = sortedPreviousDates.Any(p => p.Value >= startDate);
            }
            else
            {
                classicValidation = sortedPreviousDates.Any(p => p.Key <= endDate && p.Value == PublicConstants.DATETIME_MINVALUE_FOR_WINTID());
                // Example with day numbers: previous range 1 to 10 and new range 5 to 15 give
                // true, because the new start 5 lies inside 1 to 10; a new range 11 to 15 touches
                // neither bound and gives false.
                exceptionClassic = sortedPreviousDates.Any(p => (p.Key >= startDate && p.Key <= endDate) || p.Value >= startDate && p.Value <= endDate);
                exceptionValueInsideRange = sortedPreviousDates.Any(p => (startDate >= p.Key && startDate <= p.Value) || endDate >= p.Key && endDate <= p.Value);
            }

            exceptionDatesFound = endDateIsWintidMinValue || exceptionOpenEnded || classicValidation || exceptionClassic || exceptionValueInsideRange;

            return exceptionDatesFound;
        }

        #region Methods used to validate and save shift plan assignments for multiple positions

        public List<ErrorResultWithCode> SaveEmployeeShiftPlanAssignments(List<EmployeeShiftPlanCargo> shiftPlanEmployeesList, bool bypassOptionalValidations)
        {
            return SaveEmployeeShiftPlanAssignments(shiftPlanEmployeesList, bypassOptionalValidations, null);
        }

        /// <summary>
        /// Saves assignments for several positions in two phases. First every position is
        /// validated; then, if nothing failed or optional checks are bypassed, all positions are
        /// saved and the data monitor is notified. Errors other than cycle-hour mismatch and AML
        /// failures throw. When only those two kinds occur and bypassOptionalValidations is false,
        /// nothing is saved and the errors are returned.
        /// </summary>
        internal List<ErrorResultWithCode> SaveEmployeeShiftPlanAssignments(List<EmployeeShiftPlanCargo> shiftPlanEmployeesList, bool bypassOptionalValidations, ITransactionHelper transaction)
        {
            _log.TraceEntry(shiftPlanEmployeesList, bypassOptionalValidations, transaction);

            var t = DataHelper.GetTransactionObject(transaction);
            var errorMessages = new List<ErrorResultWithCode>();
            try
            {
                var positionIds = shiftPlanEmployeesList.Select(x => x.AnsattNr).ToList();
                var allAssignedShiftPlans = GetEmployeeShiftPlansByPositionList(positionIds, t);

                var listsOfShiftPlanAssignmentsToSave = new Dictionary<long, List<EmployeeShiftPlanCargo>>();
                foreach (var positionGroup in shiftPlanEmployeesList.GroupBy(x => x.AnsattNr))
                {
                    // Each position's submitted cargos are merged into its stored assignments, and
                    // open-ended entries are closed before validation, so validation sees the list
                    // in the form that will be saved.
                    var positionShiftPlanAssignments = FillInEndDatesAndReturnNewAndOriginalShiftPlanAssignments(positionGroup, allAssignedShiftPlans);
                    listsOfShiftPlanAssignmentsToSave.Add(positionGroup.Key, positionShiftPlanAssignments);
                }

                errorMessages.AddRange(ValidateAndReturnErrorsThrowOnCritical(listsOfShiftPlanAssignmentsToSave, allAssignedShiftPlans, bypassOptionalValidations, t));

                if (errorMessages.Count == 0 || bypassOptionalValidations)
                {
                    SaveShiftplanAssignmentsForAllPositionsAndUpdateErrorMessages(listsOfShiftPlanAssignmentsToSave, errorMessages, t);

                    //Informs client that data must be updated
                    DataMonitorService.SaveDataUpdateForIdentity(WinTidDataType.ShiftPlan, t);
                }
            }
            catch (Exception exc)
            {
                _log.TraceCatch(exc);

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

            _log.TraceExit(errorMessages);
            return errorMessages;
        }

        /// <summary>
        /// Returns an empty list when every position validates. Otherwise it converts the failures,
        /// throwing when any of them cannot be bypassed.
        /// </summary>
        private List<ErrorResultWithCode> ValidateAndReturnErrorsThrowOnCritical(Dictionary<long, List<EmployeeShiftPlanCargo>> listsOfShiftPlanAssignmentsToSave, GeneriskIdOgCargoListe<int, EmployeeShiftPlanCargo> allAssignedShiftPlans, bool bypassOptionalValidations, ITransactionHelper transaction)
        {
            var errorMessages = new List<ErrorResultWithCode>();
            var validationErrors = new List<ShiftPlanFailureResult>();

            ValidateShiftPlanAssignmentsForAllPositions(bypassOptionalValidations, listsOfShiftPlanAssignmentsToSave, allAssignedShiftPlans, validationErrors, transaction);

            if (validationErrors.Any())
            {
                errorMessages = HandleValidationErrorsThrowOnAnyCriticalError(validationErrors);
            }

            return errorMessages;
        }

        private void ValidateShiftPlanAssignmentsForAllPositions(bool bypassOptionalValidations, Dictionary<long, List<EmployeeShiftPlanCargo>> listsOfShiftPlanAssignmentsToSave, GeneriskIdOgCargoListe<int, EmployeeShiftPlanCargo> allAssignedShiftPlans, List<ShiftPlanFailureResult> validationErrors, ITransactionHelper transaction)
        {
            foreach (var positionAssignments in listsOfShiftPlanAssignmentsToSave)
            {
                // Each position is validated against its merged map. AML messages already
                // collected from another position are dropped on the way in.
                var changedShiftPlanMap = GetChangedPositionsShiftPlanMap(positionAssignments.Key, positionAssignments.Value, allAssignedShiftPlans);
                AddNonDuplicateErrorsToValidationErrors(ValidateShiftPlanAssignments(positionAssignments.Key, changedShiftPlanMap, bypassOptionalValidations, transaction), validationErrors);
            }
        }

        /// <summary>
        /// Only the codes PositionShiftPlanMismatch and the AML failure code may be returned to the
        /// caller. Any other code throws all failures, bypassable ones included, as one
        /// AggregateException.
        /// </summary>
        private static List<ErrorResultWithCode> HandleValidationErrorsThrowOnAnyCriticalError(List<ShiftPlanFailureResult> validationErrors)
        {
            var errorMessages = validationErrors.Select(x => new ErrorResultWithCode(x.FailedException, x.UserInfo)).ToList();

            //Only cycle hour mismatches and AML validations are allowed to be bypassed
            if (errorMessages.Any(x => x.Code != "PositionShiftPlanMismatch" && x.Code != "ShiftPlan - AML validation failure"))
            {
                throw new AggregateException(validationErrors.Select(x => x.FailedException));
            }

            return errorMessages;
        }

        /// <summary>
        /// Each position goes through SaveShiftPlanAssignmentsWithoutValidation, which merges,
        /// saves and regenerates that position. Its per-position save failures are appended to the
        /// returned messages instead of being thrown.
        /// </summary>
        private void SaveShiftplanAssignmentsForAllPositionsAndUpdateErrorMessages(Dictionary<long, List<EmployeeShiftPlanCargo>> listsOfShiftPlanAssignmentsToSave, List<ErrorResultWithCode> errorMessages, ITransactionHelper t)
        {
            foreach (var positionAssignments in listsOfShiftPlanAssignmentsToSave)
            {
                var saveFailures = SaveShiftPlanAssignmentsWithoutValidation(positionAssignments.Value, t);
                if (saveFailures.Any())
                {
                    var saveErrorMessages = saveFailures.Select(x => new ErrorResultWithCode(x.FailedException, x.UserInfo)).ToList();
                    errorMessages.AddRange(saveErrorMessages);
                }
            }
        }

        /// <summary>
        /// Drops an AML failure whose message already appears among the collected AML failures that
        /// have no user info; all other failures are kept, repeats included.
        /// </summary>
        private static void AddNonDuplicateErrorsToValidationErrors(List<ShiftPlanFailureResult> errors, List<ShiftPlanFailureResult> validationErrors)
        {
            foreach (var shiftPlanFailureResult in errors)
            {
                var isAmlError = shiftPlanFailureResult.FailedException is ValidationException && ((WinTidApplicationException)shiftPlanFailureResult.FailedException).ErrorCode == "ShiftPlan - AML validation failure";

                //Duplicate AML validations - only need to see them once
                bool amlValidationErrorAlreadyAdded = isAmlError && validationErrors.Any(x => x.UserInfo == null && x.FailedException.Message == shiftPlanFailureResult.FailedException.Message && x.FailedException is ValidationException && ((WinTidApplicationException)x.FailedException).ErrorCode == "ShiftPlan - AML validation failure");

                if (!amlValidationErrorAlreadyAdded)
                {
                    validationErrors.Add(shiftPlanFailureResult);
                }
            }
        }

        /// <summary>
        /// Merges one position's submitted cargos into its stored assignments, then closes
        /// open-ended entries in the order the merged map enumerates them.
        /// </summary>
        private List<EmployeeShiftPlanCargo> FillInEndDatesAndReturnNewAndOriginalShiftPlanAssignments(IGrouping<long, EmployeeShiftPlanCargo> positionGroup, GeneriskIdOgCargoListe<int, EmployeeShiftPlanCargo> allAssignedShiftPlans)
        {
            var changedShiftPlanMap = GetChangedPositionsShiftPlanMap(positionGroup.Key, positionGroup.ToList(), allAssignedShiftPlans);

            var shiftPlanAssignments = new List<EmployeeShiftPlanCargo>();
            foreach (EmployeeShiftPlanCargo shiftPlanAssignment in changedShiftPlanMap)
            {
                shiftPlanAssignments.Add(shiftPlanAssignment);
            }

            FillInEndDates(shiftPlanAssignments);
            return shiftPlanAssignments;
        }

        #endregion
    }
}
