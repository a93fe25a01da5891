/*
 * Manages work schedule templates. It loads a template with its rows, custom summary targets and
 * active summary ids, and saves new, copied or edited templates while keeping only rows of
 * positions the current user may edit. It also deletes templates, keeps per-user notes, and rolls
 * a template out over a date range into overview rows with holiday shift mapping. Each public
 * method forwards to an internal overload whose body runs through DataHelper.TransactionWrapper
 * with the caller's transaction or null. Roll-out and AML validation build rows the same way:
 * TemplateRollOutHelper turns template days into dated days, and the results are either saved or
 * only checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;
using Calmeria.Cargo.Staffing.WorkSchedule.ShiftSummary;
using Calmeria.Cargo.Staffing.WorkSchedule.Template;
using Calmeria.DataAccess.Staffing.WorkSchedule;
using Calmeria.Service.Staffing.WorkSchedule.Summary;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Cargo.Staffing.HolidaySetup;
using Calmeria.Resources;
using Calmeria.Service.Assignments;
namespace Calmeria.Service.Staffing.WorkSchedule
{
    /// <summary>
    /// Extends WorkScheduleBaseService, which supplies _sqlDb and the row helpers
    /// DeleteRemovedItemsFromRowsAndGetDeletedResults and GetUpdatedShifts used during updates.
    /// </summary>
    [Log]
    public class WorkScheduleTemplateService : WorkScheduleBaseService
    {
        /// <summary>
        /// Used only to compute AML violations before roll-out.
        /// </summary>
        private readonly WorkScheduleOverviewDetailService _overviewDetailService;

        /// <summary>
        /// When no detail service is given, one is built with a null argument. _sqlDb must hold a
        /// WorkScheduleTemplateSqlDb, because every data call goes through the cast in
        /// _workScheduleTemplateSqlDb.
        /// </summary>
        public WorkScheduleTemplateService(WorkScheduleOverviewDetailService overviewDetailService = null)
        {
            _overviewDetailService = overviewDetailService ?? new WorkScheduleOverviewDetailService(null);
            _sqlDb = new WorkScheduleTemplateSqlDb();
        }

        /// <summary>
        /// The `as` cast yields null if _sqlDb is ever set to another type, and each data call here
        /// would then throw a NullReferenceException.
        /// </summary>
        private WorkScheduleTemplateSqlDb _workScheduleTemplateSqlDb => this._sqlDb as WorkScheduleTemplateSqlDb;


        /// <summary>
        /// Field initializers run before the constructor body, so both services exist before any
        /// method is called.
        /// </summary>
        private readonly ShiftSummaryService _shiftSummaryService = new();
        /// <summary>
        /// Writes the generated overview rows during roll-out and is built with the detail
        /// service's static change listener.
        /// </summary>
        private readonly WorkScheduleOverviewService _workScheduleOverviewService = new WorkScheduleOverviewService(WorkScheduleOverviewDetailService.OverviewServiceChangeListener, null);

        #region Template Roll Out
        /// <summary>
        /// Runs the roll-out without an outer transaction.
        /// </summary>
        public void RollOutTemplate(TemplateRollOutOptions rollOutOptions) => RollOutTemplate(rollOutOptions, null);

        /// <summary>
        /// Options are validated before any data access. The template is loaded with no filters, so
        /// all rows take part, and unassigned rows are generated too. The empty-result exception is
        /// thrown inside the transaction body, so nothing is saved when no row yields a dated
        /// shift.
        /// </summary>
        internal void RollOutTemplate(TemplateRollOutOptions rollOutOptions, ITransactionHelper transaction)
        {
            rollOutOptions.Validate();
            DataHelper.TransactionWrapper(transaction,
            t => {
                var template = this.GetWorkScheduleTemplateWithRelationsById(rollOutOptions.TemplateId, null, t);
                var overviewRows = this.GetOverviewRowsWithTemplateData(template, rollOutOptions, true, t);
                if (!overviewRows.Any())
                {
                    var ex = new ValidationException("Template has nothing to roll out");
                    ex.ErrorCode = "Nothing to roll out";
                    ex.ResourceName = nameof(WinTid.TemplateHasNothingToRollOut);
                    throw ex;
                }
                SaveTemplateRollOutData(template, overviewRows, rollOutOptions, t);
            });
        }
        #endregion
        #region AML Rule Validation Before Roll Out

        /// <summary>
        /// Runs the AML check without an outer transaction.
        /// </summary>
        public List<WorkScheduleRowForAml> ValidateAmlBeforeRollout(TemplateRollOutOptions rollOutOptions) => this.ValidateAmlBeforeRollout(rollOutOptions, null);

        /// <summary>
        /// Builds the same rows as roll-out but passes false, so unassigned rows are left out, and
        /// nothing is saved. An empty row list returns an empty list without calling the detail
        /// service.
        /// </summary>
        internal List<WorkScheduleRowForAml> ValidateAmlBeforeRollout(TemplateRollOutOptions rollOutOptions, ITransactionHelper transaction)
        {
            rollOutOptions.Validate();
            return DataHelper.TransactionWrapper(transaction, t =>
                {
                    var template = this.GetWorkScheduleTemplateWithRelationsById(rollOutOptions.TemplateId, null, t);
                    var overviewRows = this.GetOverviewRowsWithTemplateData(template, rollOutOptions, false, t);
                    if (!overviewRows.Any()) return [];
                    var amlViolationDataOptions = new AmlViolationsOptions
                    {
                        OverviewOptions = new AmlOverviewViolationOptions
                        {
                            StartDate = rollOutOptions.StartDate,
                            EndDate = rollOutOptions.EndDate,
                            NrOfWeeksForBuffer = rollOutOptions.NrOfWeeksForAmlViolationsBuffer ?? 4
                        },
                        Rows = overviewRows.Select(row => new WorkScheduleRowForAml(row)).ToList()
                    };
                    // Each generated row is wrapped in WorkScheduleRowForAml, and the detail
                    // service decides which of them break the rules.
                    return _overviewDetailService.GetDepartmentAmlViolations(amlViolationDataOptions, t);
                });
        }
        #endregion

        #region  Template List, Details, Save, Delete 

        /// <summary>
        /// Loads a template without an outer transaction.
        /// </summary>
        public WorkScheduleTemplateWithRows GetWorkScheduleTemplateWithRelationsById(long templateId, WorkScheduleFilters filters) => this.GetWorkScheduleTemplateWithRelationsById(templateId, filters, null);
        /// <summary>
        /// Throws a ValidationException when no template has this id, so a returned template is
        /// never null. Rows are loaded with the given filters, which may be null.
        /// </summary>
        internal WorkScheduleTemplateWithRows GetWorkScheduleTemplateWithRelationsById(long templateId, WorkScheduleFilters filters, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t =>
            {
                var template = _workScheduleTemplateSqlDb.GetTemplateById(templateId, t);
                if (template == null) 
                {
                    throw new ValidationException(WinTid.SetupNotFound);
                }
                // Only rows matching the filters are attached. The save path relies on this to
                // compare just the part of the template the user was editing.
                template.Rows = _workScheduleTemplateSqlDb.ListTemplateRowsWithRelationsForTemplateId(templateId, filters, t);
                template.CustomTargets = _shiftSummaryService.ListCustomTemplateTargets(templateId, t);

                // ActiveSummaryIds covers active summaries of this template with no location or
                // creator restriction, unlike the narrower query used when saving.
                var summariesWithContent = _shiftSummaryService.ListShiftSummaries(new SummaryFetchOptions()
                {
                    IsActive = true,
                    TemplateId = templateId
                }, t);

                template.ActiveSummaryIds = summariesWithContent.Select(x => x.Id).ToList();
                return template;
            });
        }
        public List<WorkScheduleTemplateWithRows> ListWorkScheduleTemplatesByLocationId(int locationId) => ListWorkScheduleTemplatesByLocationId(locationId, null);
        /// <summary>
        /// Passes straight through to the data layer, so an unknown location is not checked here.
        /// </summary>
        internal List<WorkScheduleTemplateWithRows> ListWorkScheduleTemplatesByLocationId(int locationId, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t =>
            {
                return _workScheduleTemplateSqlDb.ListTemplatesByLocationId(locationId, t);
            });
        }

        public long SaveWorkScheduleTemplateWithRelations(WorkScheduleTemplateWithRows template, long? templateIdToCopy, WorkScheduleFilters filters) => SaveWorkScheduleTemplateWithRelations(template, templateIdToCopy, filters, null);

        /// <summary>
        /// Sanitizing, validation and the timestamp update happen before the transaction starts, so
        /// invalid input fails without touching the database. New rows, days and shifts are
        /// inserted after either save path, then summary settings are saved. Orphan cleanup and
        /// cache clearing run only for updates. For new templates, template.Id holds the id
        /// assigned during insertion.
        /// </summary>
        internal long SaveWorkScheduleTemplateWithRelations(WorkScheduleTemplateWithRows template, long? templateIdToCopy, WorkScheduleFilters filters, ITransactionHelper transaction)
        {
            template.SanitizeTemplateData();
            template.ValidateWithRows();
            template.UpdateCurrentTime();
            return DataHelper.TransactionWrapper(transaction,
                t =>
                {
                    // A copy always goes through the insert path, and that path throws unless the
                    // template is new, so copying requires a new template object.
                    var saveAsNew = template.IsNew || templateIdToCopy.HasValue;
                    var allowedRows = saveAsNew ? this.HandleSavingNewTemplateAndGetNewRows(template, templateIdToCopy, t) : this.HandleUpdatingExistingTemplate(template, filters, t);
                    // Only items that report IsNew are inserted. Existing items were already
                    // written or updated by the update path.
                    this.AddNewRowsWithDaysAndShifts(allowedRows, t);
                    this.SaveShiftSummaryTemplateInfo(template, t);
                    if (!saveAsNew)
                    {
                        _workScheduleTemplateSqlDb.DeleteOrphanedTemplateData(template.Id, t);
                        // Runs inside the transaction body, after orphaned data for the template
                        // is removed.
                        WorkScheduleTemplateDetailService.ClearCachesOnUpdatingTemplateOfId(template.Id);
                    }

                    return template.Id;
                }
            );
        }

        /// <summary>
        /// Deletes a template without an outer transaction.
        /// </summary>
        public void DeleteWorkScheduleTemplateWithRelations(long templateId) => this.DeleteWorkScheduleTemplateWithRelations(templateId, null);

        /// <summary>
        /// Deletion is refused when any row belongs to a position the user cannot fully edit.
        /// Shifts, days, rows, custom targets, active summaries and notes are removed before the
        /// template record itself. The cache is cleared after the wrapper returns, so an exception
        /// thrown earlier skips it.
        /// </summary>
        internal void DeleteWorkScheduleTemplateWithRelations(long templateId, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t =>
            {
                this.ValidateUserHasFullAccessToAllPositionsOfTemplate(templateId, t);
                _workScheduleTemplateSqlDb.DeleteTemplateShifts(templateId, t);
                _workScheduleTemplateSqlDb.DeleteTemplateDays(templateId, t);
                _workScheduleTemplateSqlDb.DeleteTemplateRows(templateId, t);
                _workScheduleTemplateSqlDb.DeleteShiftSummaryTemplateCustomTargets(templateId, t);
                _workScheduleTemplateSqlDb.DeleteActiveTemplateShiftSummaries(templateId, t);
                _workScheduleTemplateSqlDb.DeleteWorkScheduleTemplateNotes(templateId, t);
                _workScheduleTemplateSqlDb.DeleteTemplate(templateId, t);
            });
            WorkScheduleTemplateDetailService.ClearCachesOnUpdatingTemplateOfId(templateId);
        }

        public void DeleteWorkScheduleTemplateDataForPosition(long positionId) => DeleteWorkScheduleTemplateDataForPosition(positionId, null);

        /// <summary>
        /// Removes shifts, days and rows tied to one position in every template. Unlike template
        /// deletion, it checks no user access and clears no cache.
        /// </summary>
        internal void DeleteWorkScheduleTemplateDataForPosition(long positionId, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t =>
            {
                _workScheduleTemplateSqlDb.DeleteTemplateShiftsForPosition(positionId, t);
                _workScheduleTemplateSqlDb.DeleteTemplateDaysForPosition(positionId, t);
                _workScheduleTemplateSqlDb.DeleteTemplateRowsForPosition(positionId, t);
            });
        }
        #endregion

        #region Template Notes
        /// <summary>
        /// Loads notes without an outer transaction.
        /// </summary>
        public List<WorkScheduleTemplateNote> GetWorkScheduleTemplateNotes(string brukerId, long templateId, int locationId) => this.GetWorkScheduleTemplateNotes(brukerId, templateId, locationId, null);

        /// <summary>
        /// Notes written by another user are returned with Disabled set. The id comparison is an
        /// ordinal, case-sensitive string comparison.
        /// </summary>
        internal List<WorkScheduleTemplateNote> GetWorkScheduleTemplateNotes(string brukerId, long templateId, int locationId, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t =>
            {
                var templateNotes = _workScheduleTemplateSqlDb.GetWorkScheduleTemplateNotes(brukerId, templateId, locationId, t);
                templateNotes.ForEach(r => {
                    if (r.BrukerId != brukerId) r.Disabled = true;
                });
                return templateNotes;
            });

        }

        /// <summary>
        /// Saves a note without an outer transaction.
        /// </summary>
        public void SaveWorkScheduleTemplateNote(WorkScheduleTemplateNote note) => this.SaveOrUpdateWorkScheduleTemplateNote(note, null);

        /// <summary>
        /// An Id above zero means the note exists: empty or null text deletes it, and other text
        /// updates it. An Id of zero or less inserts the note, even with empty text.
        /// </summary>
        public void SaveOrUpdateWorkScheduleTemplateNote(WorkScheduleTemplateNote note, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t =>
            {
                if (note.Id > 0)
                {
                    if (string.IsNullOrEmpty(note.Note))
                    {
                        _workScheduleTemplateSqlDb.DeleteWorkScheduleTemplateNote(note, t);
                        return;
                    }
                    _workScheduleTemplateSqlDb.UpdateWorkScheduleTemplateNote(note, t);
                    return;
                }
                _workScheduleTemplateSqlDb.SaveWorkScheduleTemplateNotes(note, t);
            });
        }
        #endregion

        #region Roll Out

        /// <summary>
        /// TemplateRollOutHelper is built from the options, the template and the transaction. It
        /// supplies the dates, start week, week count, usable positions, assignments, overviews and
        /// holiday mappings used below.
        /// </summary>
        private List<WorkScheduleRow> GetOverviewRowsWithTemplateData(WorkScheduleTemplateWithRows templateWithRelations, 
            TemplateRollOutOptions rollOutOptions, bool shouldGenerateUnassignedRows, ITransactionHelper t)
        {
            var rollOutHelper = new TemplateRollOutHelper(rollOutOptions, templateWithRelations, t);
            return GenerateRollOutData(templateWithRelations, rollOutHelper, shouldGenerateUnassignedRows);
        }
        #region Save Template And Summary Targets
        /// <summary>
        /// The active summary list is replaced first. With no active summaries, the method returns
        /// before custom targets are saved. Otherwise, only active summaries for this location and
        /// template created by the current user are used to decide which custom targets stay.
        /// </summary>
        private void SaveShiftSummaryTemplateInfo(WorkScheduleTemplateWithRows template, ITransactionHelper t)
        {
            _shiftSummaryService.DeleteExistingAndSaveActiveSummariesForTemplate(template.ActiveSummaryIds, template.Id, template.LocationId, t);
            if (template.ActiveSummaryIds.Count == 0)
            {
                return;
            }
            var summariesWithContent = _shiftSummaryService.ListShiftSummaries(new SummaryFetchOptions()
            {
                IsActive = true,
                LocationId = template.LocationId,
                TemplateId = template.Id,
                WasCreatedByCurrentUser = true
            }, t);
            // ToDictionary throws if the query returns the same summary id twice.
            var summaryIdMap = summariesWithContent.ToDictionary(x => x.Id, x => x);

            // Custom targets beyond the template's last day are dropped. For example, a 3-week
            // template has 21 days, so a target on DayNr 22 is discarded.
            var maxDayNr = template.NumberOfWeeks * 7;
            // With no usable summaries, stored targets are not loaded, and the filter then keeps
            // nothing because no summary id matches.
            var currentCustomSummaries = summaryIdMap.Count > 0 ? _shiftSummaryService.ListCustomTemplateTargets(template.Id, t) : new List<ShiftSummaryTargetCustomTemplate>();
            var filteredCustomSummaries = FilterUsableCustomTargets(template, maxDayNr, summaryIdMap, currentCustomSummaries);

            _shiftSummaryService.SaveCustomTemplateTargets(template.Id, filteredCustomSummaries, t);
        }

        /// <summary>
        /// A target survives only if its DayNr is within range, its summary is in the given map,
        /// and it differs from that summary's default for the same weekday. For example, a target
        /// of 5 against a default of 5 is dropped as redundant, but 6 is kept. A weekday with no
        /// default always keeps its target.
        /// </summary>
        private static List<ShiftSummaryTargetCustomTemplate> FilterUsableCustomTargets(WorkScheduleTemplateWithRows template, int maxDayNr, 
            Dictionary<int, ShiftSummary> activeSummariesForLocation, List<ShiftSummaryTargetCustomTemplate> currentCustomSummaries)
        {
            var filteredCustomSummaries = new List<ShiftSummaryTargetCustomTemplate>();
            var allTargets = CombineCustomTargetsFromOriginalAndUpdated(template, currentCustomSummaries);
            foreach (var customTarget in allTargets)
            {
                if (customTarget.DayNr > maxDayNr || !activeSummariesForLocation.TryGetValue(customTarget.SummaryId, out var matchingSummaryInMemory))
                {
                    continue;
                }
                var defaultTarget = matchingSummaryInMemory.DefaultTargets.Find(x => x.DayOfWeek == customTarget.DayOfWeek);

                if (defaultTarget != null && customTarget.Target.IsEqualToWithinTolerance(defaultTarget.Target)) continue;
                filteredCustomSummaries.Add(customTarget);
            }
            return filteredCustomSummaries;
        }

        /// <summary>
        /// Targets already stored win over the template's incoming targets. An incoming target is
        /// added only when no stored target has the same DayNr and SummaryId. The stable sort by
        /// DayNr keeps stored targets ahead of incoming ones within the same day.
        /// </summary>
        private static List<ShiftSummaryTargetCustomTemplate> CombineCustomTargetsFromOriginalAndUpdated(WorkScheduleTemplateWithRows template,
            List<ShiftSummaryTargetCustomTemplate> currentCustomSummaries)
        {
            var result = new List<ShiftSummaryTargetCustomTemplate>(currentCustomSummaries);
            foreach (var target in template.CustomTargets)
            {
                if (result.Exists(x => x.DayNr == target.DayNr && x.SummaryId == target.SummaryId)) continue;
                result.Add(target);
            }
            return result.OrderBy(x => x.DayNr).ToList();
        }

        #endregion

        #region Save

        /// <summary>
        /// Compares what the user sent with the stored template loaded under the same filters minus
        /// the day range, and only for positions the user may edit. The template record is updated
        /// first. Shrinking the week count removes shifts beyond the new range. Removed items are
        /// then deleted and changed shifts updated. The returned working set is later scanned for
        /// new rows, days and shifts to insert.
        /// </summary>
        private List<WorkScheduleRow> HandleUpdatingExistingTemplate(WorkScheduleTemplateWithRows template, WorkScheduleFilters filters, ITransactionHelper t)
        {
            var filtersWithoutDateRange = GetFiltersWithoutStartEnd(filters);
            var originalTemplate
                = this.GetWorkScheduleTemplateWithRelationsById(template.Id, filtersWithoutDateRange, t);
            _workScheduleTemplateSqlDb.UpdateTemplate(template, t);
            if (originalTemplate != null && originalTemplate.NumberOfWeeks > template.NumberOfWeeks)
            {
                _workScheduleTemplateSqlDb.DeleteTemplateShiftsOutsideWeekRange(template.Id, t);
            }

            // Both lists are limited to editable positions, so rows of read-only positions are
            // neither deleted nor changed.
            var (originalRowsEditable, updatedRowsEditable) = GetRowsOfPositionsUserCanEdit(originalTemplate?.Rows, template.Rows, t);
            var filteredOriginalRows
                = FilterOriginalRowsByWhatIsAffectedBySave(originalRowsEditable, updatedRowsEditable, filtersWithoutDateRange);
            var originalRowsEnriched = updatedRowsEditable;
            // When nothing editable was sent and the filters name no row ids, the filtered
            // original rows are used as the working set.
            if (updatedRowsEditable.ToList().IsNullOrEmpty() && filters != null && filters.RowIds.IsNullOrEmpty())
            {
                originalRowsEnriched = filteredOriginalRows;
            }
            // Called with a null schemeInfo and the original filters, so any date range in the
            // filters still applies here.
            DeleteRemovedItemsFromRowsAndGetDeletedResults(originalRowsEnriched, filteredOriginalRows, true, schemeInfo: null, filters: filters, t: t);
            UpdateExistingRowsWithDaysAndShifts(originalRowsEnriched, filteredOriginalRows, t);
            return originalRowsEnriched;
        }

        /// <summary>
        /// Works on a deep copy, so the caller's filters keep their day range. A null filter stays
        /// null.
        /// </summary>
        private static WorkScheduleFilters GetFiltersWithoutStartEnd(WorkScheduleFilters filters)
        {
            if (filters == null) return null;
            var result = filters.DeepCopy();
            result.DayStartNr = null;
            result.DayEndNr = null;
            return result;
        }

        /// <summary>
        /// An original row is kept when the filters name its id or when the update sent an existing
        /// row with that id. For example, originals {1,2,3}, an update with row 2 plus one new row,
        /// and RowIds {3} give {2,3}.
        /// </summary>
        private static List<WorkScheduleRow> FilterOriginalRowsByWhatIsAffectedBySave(IEnumerable<WorkScheduleRow> originalRowsEditable, IEnumerable<WorkScheduleRow> updatedRowsEditable, WorkScheduleFilters filters)
        {
            var updatedRowIds =
                updatedRowsEditable.Where(x => !x.IsNew)
                    .Select(x => x.Id)
                    .ToHashSet();
            
            return originalRowsEditable
                .Where(x =>
                {
                    if (filters != null && !filters.RowIds.IsNullOrEmpty() && filters.RowIds.Contains(x.Id))
                    {
                        return true;
                    }
                    if (updatedRowIds.Contains(x.Id))
                    {
                        return true;
                    }
                    return false;
                })
                .ToList(); //Filter rows not part of the update if rowIds were provided
        }

        /// <summary>
        /// Inserts the template record and stores its new id before handling rows. Only editable
        /// rows are kept. Without a source template, those rows get fresh ids pointing at the new
        /// template. With a source, they are merged with the source's rows.
        /// </summary>
        private List<WorkScheduleRow> HandleSavingNewTemplateAndGetNewRows(WorkScheduleTemplateWithRows template, long? templateIdToCopy, ITransactionHelper t)
        {
            if (!template.IsNew)
                throw new ValidationException("Template must be new when saving it");
            var newTemplateId = _workScheduleTemplateSqlDb.AddTemplate(template, t);
            template.SetNewId(newTemplateId);
            var avaliablePositionRows = GetRowsOfPositionsUserCanEdit(template.Rows, null, t).Item1;
            if (!templateIdToCopy.HasValue)
            {
                SetNewIdsForRowsAndDependencies(template.Id, avaliablePositionRows);
                return avaliablePositionRows;
            }
            // Uses newTemplateId, which equals template.Id after SetNewId.
            return GetNewRowsCombinedWithCopiedOriginal(newTemplateId, avaliablePositionRows, templateIdToCopy, t);

        }

        /// <summary>
        /// The source template is loaded unfiltered. Its editable rows whose ids don't appear among
        /// the incoming rows come first, followed by the incoming rows. All of them then get fresh
        /// ids tied to the new template, so source rows are duplicated rather than moved.
        /// </summary>
        private List<WorkScheduleRow> GetNewRowsCombinedWithCopiedOriginal(long templateId, List<WorkScheduleRow> usableTemplateRows,
            long? templateIdToCopy, ITransactionHelper t)
        {
            var originalTemplate = this.GetWorkScheduleTemplateWithRelationsById(templateIdToCopy.Value, null, t);
            var copyOriginalRows = GetRowsOfPositionsUserCanEdit(originalTemplate?.Rows, null, t).Item1;

            //We only want to add original rows that are excluded from the input (the user's possible modifications)
            var updatedRowIds = usableTemplateRows.Select(row => row.Id);
            // updatedRowIds is a lazy query, so it is re-enumerated for each source row checked.
            var extraRows =
                new List<WorkScheduleRow>(
                    new List<WorkScheduleRow>(copyOriginalRows.Where(originalRow => !updatedRowIds.Contains(originalRow.Id)))
                        .Concat(usableTemplateRows));
            SetNewIdsForRowsAndDependencies(templateId, extraRows);
            return extraRows;
        }

        /// <summary>
        /// Points each row's TemplateData at the new template and calls SetNewId(-1) on every row,
        /// day and shift, so nested items are handled along with their rows.
        /// </summary>
        private static void SetNewIdsForRowsAndDependencies(long newTemplateId, List<WorkScheduleRow> rows)
        {
            rows.ForEach(row =>
            {
                row.TemplateData.TemplateId = newTemplateId;
                row.SetNewId(-1);
                row.Days.ForEach(day =>
                {
                    day.SetNewId(-1);
                    day.Shifts.ForEach(shift =>
                    {
                        shift.SetNewId(-1);
                    });
                });
            });
        }

        /// <summary>
        /// Loads the whole template without filters and compares the total row count with the
        /// editable row count. A single row of a read-only or unassigned-to-user position blocks
        /// deletion.
        /// </summary>
        private void ValidateUserHasFullAccessToAllPositionsOfTemplate(long templateId, ITransactionHelper t)
        {
            var template = this.GetWorkScheduleTemplateWithRelationsById(templateId, null, t);
            if (template == null)
            {
                var ex = new ValidationException("Nothing to delete - the setup isnt found");
                ex.ResourceName = nameof(WinTid.SetupNotFound);
                throw ex;
            }
            var originalTemplate = template;
            if (GetRowsOfPositionsUserCanEdit(originalTemplate.Rows, null, t).Item1.Count !=
                originalTemplate.Rows.Count)
            {
                var ex = new ValidationException("Cant delete with positions the user does not have full access to");
                ex.ResourceName = nameof(WinTid.CantDeleteTemplateWithoutFullAccess);
                throw ex;
            }
        }

        /// <summary>
        /// Overview rows are saved first, then the generated custom targets if there are any. Last,
        /// the template gets a fresh timestamp and is stored with status RolledOut.
        /// </summary>
        private void SaveTemplateRollOutData(WorkScheduleTemplateWithRows template, List<WorkScheduleRow> overviewRows, TemplateRollOutOptions rollOutOptions, ITransactionHelper t)
        {
            _workScheduleOverviewService.SaveWorkScheduleOverviews(overviewRows, null, t);
            var customTargets = GenerateOverviewSummaryTargetsForRollOut(template, rollOutOptions);
            if (customTargets.Count > 0)
            {
                _shiftSummaryService.SaveCustomTargets(customTargets, t);
            }
            template.UpdateCurrentTime();
            template.Status = WorkScheduleTemplateStatus.RolledOut;
            _workScheduleTemplateSqlDb.UpdateTemplate(template, t);
        }
        #endregion

        /// <summary>
        /// Only the weekday of a template target is used, not its DayNr. Each target yields one
        /// dated entry for every date in the range with that weekday. For example, a two-week range
        /// gives a Monday target two entries. With no custom targets, an empty list is returned.
        /// </summary>
        private List<ShiftSummaryTargetCustom> GenerateOverviewSummaryTargetsForRollOut(WorkScheduleTemplateWithRows template, TemplateRollOutOptions rollOutOptions)
        {
            var summaryTargets = new List<ShiftSummaryTargetCustom>();
            if (template.CustomTargets.IsNullOrEmpty())
            {
                return summaryTargets;
            }
            var daysOfWeekDaysMap = DateTimeHelper.MapDateIntervalIntoDaysOfWeekList(rollOutOptions.StartDate, rollOutOptions.EndDate);
            foreach (var target in template.CustomTargets)
            {
                if (daysOfWeekDaysMap.TryGetValue(target.DayOfWeek, out var dateTimes))
                {
                    var matchingDays = dateTimes.Select(x => new ShiftSummaryTargetCustom { Date = x, SummaryId = target.SummaryId, Target = target.Target }).ToList();
                    summaryTargets.AddRange(matchingDays);
                }
            }
            return summaryTargets;
        }
        /// <summary>
        /// Unassigned rows are included only when the flag is set, and assigned rows only when
        /// their position is usable for this roll-out. Rows with no dated shifts are left out.
        /// </summary>
        private List<WorkScheduleRow> GenerateRollOutData(WorkScheduleTemplateWithRows templateWithRelations, TemplateRollOutHelper map, bool shouldGenerateUnassignedRows)
        {
            var result = new List<WorkScheduleRow>();
            foreach (var row in shouldGenerateUnassignedRows ? templateWithRelations.Rows : templateWithRelations.Rows.Where(row => !row.IsUnassigned))
            {
                if (row.IsUnassigned || map.PositionIdsUsable.Contains(row.PositionId.Value))
                {
                    var dataToSave = GetRollOutSaveDataForRow(row, map);
                    if (dataToSave != null)
                    {
                        result.Add(dataToSave);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns null when no date in the range yields a shift. Unassigned rows get no overview,
        /// while assigned rows take the first overview with the same position.
        /// </summary>
        private WorkScheduleRow GetRollOutSaveDataForRow(WorkScheduleRow row, TemplateRollOutHelper helper)
        {
            var templateRowDays =  this.GetTemplateDaysWithCalculatedDates(row, helper);
            if (templateRowDays.Count == 0) return null;
            var overview = row.IsUnassigned ? null : helper.Overviews.Find(x => x.PositionId == row.PositionId);
            return WorkScheduleRow.FromTemplateRowAndDaysWithDates(row, templateRowDays, overview);
        }

        /// <summary>
        /// Unassigned rows accept every date. Assigned rows need an assignment that is active on
        /// that date.
        /// </summary>
        private static bool CanUseDateForRollOut(DateTime date, WorkScheduleRow row, TemplateRollOutHelper map)
        {
            if (row.IsUnassigned)
            {
                return true;
            }
            return map.Assignments[row.PositionId.Value].IsActiveOn(date);
        }

        /// <summary>
        /// Walks the range one day at a time, with both ends included. It skips dates outside the
        /// assignment, maps each date to its template day, and applies holiday rules. A date is
        /// kept only if at least one shift remains, which can happen even without a template day
        /// when a holiday fallback shift applies.
        /// </summary>
        private List<WorkScheduleDay> GetTemplateDaysWithCalculatedDates(WorkScheduleRow row, TemplateRollOutHelper helper)
        {
            var templateRowDays = new List<WorkScheduleDay>();
            for (var currentDate = helper.StartDate; currentDate <= helper.EndDate; currentDate = currentDate.AddDays(1))
            {
                if (!CanUseDateForRollOut(currentDate, row, helper))
                {
                    continue;
                }
                var existingDayOnDate = GetDayForDateDayNr(CalculateDayNrForDateTime(currentDate, helper.StartDate, helper.StartWeek), row, helper);
                var resolvedShifts = ApplyHolidayShiftMapping(existingDayOnDate?.Shifts, currentDate, helper);
                if (resolvedShifts.Any())
                {
                    var rowWithOverviewDate = new WorkScheduleDay
                    {
                        Shifts = resolvedShifts,
                        OverviewData = new DayOverviewData
                        {
                            Date = currentDate
                        }
                    };
                    templateRowDays.Add(rowWithOverviewDate);
                }
            }
            return templateRowDays;
        }

        /// <summary>
        /// Each original shift is mapped, kept or dropped. One fallback shift is added when the
        /// default says to always use a shift type and a shift was dropped or the day had none. For
        /// example, shifts A and B where A maps to A2, with default "always X", give [A2, X].
        /// </summary>
        private static List<WorkScheduleShift> ApplyHolidayShiftMapping(List<WorkScheduleShift> shifts, DateTime date, TemplateRollOutHelper helper)
        {
            // If the date is a holiday - and the user has selected a holiday shift to replace with
            // The default is only relevant if there is no matching holiday shift found
            helper.TryGetDefaultForDate(date, out var holidayDefault);
            var resolvedShifts = new List<WorkScheduleShift>();

            var hasUnmatchedOriginalShift = false;
            // A missing template day gives null shifts, which are treated as an empty list.
            foreach (var shift in shifts ?? [])
            {
                hasUnmatchedOriginalShift |= ShouldFallBackToHolidayDefault(resolvedShifts, shift, date, helper, holidayDefault);
            }

            if (ShouldAddAlwaysShiftFallback(shifts, hasUnmatchedOriginalShift, holidayDefault))
            {
                resolvedShifts.Add(CreateAlwaysShiftFallback(holidayDefault.AlwaysShiftTypeId.Value));
            }

            return resolvedShifts;
        }

        /// <summary>
        /// True only for an AlwaysUseShiftType default with a shift type id when a shift was
        /// dropped or there were no shifts at all.
        /// </summary>
        private static bool ShouldAddAlwaysShiftFallback(List<WorkScheduleShift> shifts, bool hasUnmatchedOriginalShift, HolidaySetupDefault holidayDefault)
        {
            return holidayDefault != null && holidayDefault.Behavior == HolidaySetupDefaultBehavior.AlwaysUseShiftType && holidayDefault.AlwaysShiftTypeId.HasValue && (hasUnmatchedOriginalShift || (!(shifts?.Any() ?? false)));
        }

        /// <summary>
        /// Adds the result to resolvedShifts and returns true only when the shift was dropped in
        /// favour of the holiday default. An explicit shift type mapping wins first. A missing or
        /// None default keeps the shift. NoShiftTypeOnDay drops it. AlwaysUseShiftType with an id
        /// drops it so the fallback can replace it. Any other case keeps the shift.
        /// </summary>
        private static bool ShouldFallBackToHolidayDefault(List<WorkScheduleShift> resolvedShifts, WorkScheduleShift shift, DateTime date, TemplateRollOutHelper helper, HolidaySetupDefault holidayDefault)
        {
            if (helper.TryGetMappedShiftTypeId(date, shift.ShiftTypeId, out var mappedShiftTypeId))
            {
                // The copy carries the new type, so the template's own shift stays unchanged.
                var mappedShift = shift.Copy();
                mappedShift.ShiftTypeId = mappedShiftTypeId;
                resolvedShifts.Add(mappedShift);
                return false;
            }

            if (holidayDefault == null || holidayDefault.Behavior == HolidaySetupDefaultBehavior.None)
            {
                resolvedShifts.Add(shift);
                return false;
            }

            if (holidayDefault.Behavior == HolidaySetupDefaultBehavior.NoShiftTypeOnDay)
            {
                return true;
            }

            if (holidayDefault.Behavior == HolidaySetupDefaultBehavior.AlwaysUseShiftType
                && holidayDefault.AlwaysShiftTypeId != null)
            {
                return true;
            }

            resolvedShifts.Add(shift);
            return false;
        }


        /// <summary>
        /// The fallback carries only a shift type. Every other field keeps its default.
        /// </summary>
        private static WorkScheduleShift CreateAlwaysShiftFallback(int shiftTypeId) => new()
        {
            ShiftTypeId = shiftTypeId
        };

        /// <summary>
        /// Day numbers count from 1 at the first weekday of the roll-out's starting template week.
        /// For example, if ToIndex gives 2 for the start date and startWeek is 2, the base is 3 + 7
        /// = 10, and a date five days later is day 15.
        /// </summary>
        private static int CalculateDayNrForDateTime(DateTime currentDate, DateTime startDate, int startWeek)
        {
            if (currentDate < startDate)
            {
                // Dates before the start would give numbers below the base and are rejected.
                throw new InvalidOperationException("Not allowed to roll out for dates before roll out start.");
            }
            var dayOfWeekStartCarNr = startDate.DayOfWeek.ToIndex() + 1;
            var weekStart = (startWeek - 1) * 7;
            var baseDayNumber = dayOfWeekStartCarNr + weekStart;
            var dateDayDiff = (currentDate.Date - startDate).Days;
            return baseDayNumber + dateDayDiff;
        }

        /// <summary>
        /// Returns null when the row has no template day with that number.
        /// </summary>
        private static WorkScheduleDay GetDayForDateDayNr(int dayNr, WorkScheduleRow row, TemplateRollOutHelper helper)
        {
            // For example, with a two-week template, day 15 becomes 1 and day 14 stays 14.
            var sanitizedDayNr = ((dayNr - 1) % (helper.NumberOfWeeks * 7)) + 1; //the template only has templateWithRelations.Numweeks*7 amount of days per position
            return row.Days.Find(x => x.TemplateData.DayNr == sanitizedDayNr);
        }

        #endregion

        #region Putting Everything into the database

        /// <summary>
        /// Inserts rows, then days, then shifts. Days and shifts are collected from every row, so
        /// new days or shifts under existing rows are inserted too.
        /// </summary>
        private void AddNewRowsWithDaysAndShifts(List<WorkScheduleRow> templateRows, ITransactionHelper t)
        {
            var newRows = templateRows.Where(x => x.IsNew).ToList();
            _workScheduleTemplateSqlDb.AddTemplateRows(newRows, t);


            var newDays = templateRows.SelectMany(x => x.Days).Where(x => x.IsNew).ToList();
            _workScheduleTemplateSqlDb.AddTemplateDays(newDays, t);

            var newShifts = templateRows.SelectMany(x => x.Days).SelectMany(x => x.Shifts).Where(x => x.IsNew).ToList();
            _workScheduleTemplateSqlDb.AddTemplateShifts(newShifts, t);
        }

        /// <summary>
        /// Only shifts are written here. GetUpdatedShifts decides which changed between the
        /// original and updated rows.
        /// </summary>
        private void UpdateExistingRowsWithDaysAndShifts(IEnumerable<WorkScheduleRow> updated, IEnumerable<WorkScheduleRow> original, ITransactionHelper t)
        {
            var updatedShifts = GetUpdatedShifts(updated, original);
            if (updatedShifts.Any())
            {
                _workScheduleTemplateSqlDb.UpdateTemplateShifts(updatedShifts, t);
            }
        }

        /// <summary>
        /// When both lists are null or empty, two empty lists are returned and no assignments are
        /// loaded. Otherwise, the current user's assigned positions are loaded once and used to
        /// filter both lists.
        /// </summary>
        private static (List<WorkScheduleRow> OriginalRows, List<WorkScheduleRow> UpdatedRows) GetRowsOfPositionsUserCanEdit(
            List<WorkScheduleRow> originalRows, List<WorkScheduleRow> updatedRows, ITransactionHelper t)
        {
            if (originalRows.IsNullOrEmpty() 
                && updatedRows.IsNullOrEmpty())
            {
                return ([], []);
            }

            var assignmentService = new AssignmentsService();
            var identity = AuditLogService.GetIdentity();
            var assignments = assignmentService.ListAndCacheAllUserAssignedPositionsAsMiniCargos(identity.BrukerId, false, t);
            
            var originalFiltered = GetRowsFromTemplateThatUserCanEdit(originalRows, assignments);
            var updatedFiltered = GetRowsFromTemplateThatUserCanEdit(updatedRows, assignments);
            return (originalFiltered, updatedFiltered);
        }

        /// <summary>
        /// Calls SetNewId with each object's current id on the row, its days and their shifts.
        /// </summary>
        private static void UpdateRowIdsFromSelf(List<WorkScheduleRow> rows)
        {
            rows.ForEach(x =>
            {
                x.SetNewId(x.Id);
                x.Days.ForEach(y =>
                {
                    y.SetNewId(y.Id);
                    y.Shifts.ForEach(z =>
                    {
                        z.SetNewId(z.Id);
                    });
                });
            });
        }
        /// <summary>
        /// Unassigned rows are always kept. A position row is kept only when the user has an
        /// assignment for it that isn't read-only. The kept row objects are the caller's own
        /// instances, so the id reset below changes them in place.
        /// </summary>
        private static List<WorkScheduleRow> GetRowsFromTemplateThatUserCanEdit(List<WorkScheduleRow> rows, Dictionary<long, EmployeeAssignmentCargoMini> assignments)
        {
            if (rows == null || !rows.Any())
            {
                return [];// Dont need to get rows:)
            }
            var result = rows.Where(row =>
            {
                if (row.IsUnassigned) return true;
                if (!assignments.TryGetValue(row.PositionId.Value, out var assignment)) return false;
                return !assignment.ReadOnly;
            }).ToList();
            UpdateRowIdsFromSelf(result);
            return result;
        }
        #endregion

    }

}
