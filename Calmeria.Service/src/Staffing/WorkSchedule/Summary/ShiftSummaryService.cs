/*
 * Manages a managing user's shift summaries and their targets: it creates, updates, lists, hides
 * and deletes summaries, records which summaries are active on a page, and saves per-date and
 * per-template custom targets. Each public method passes a null transaction to an internal
 * overload. That overload runs its body through DataHelper.TransactionWrapper, and every helper
 * and ShiftSummarySqlDb call receives the same handle t, so chained steps share one transaction.
 * The user id comes from AuditLogService and the page type from the async context, not from
 * arguments. Deleting a summary also removes its row states through WorkScheduleRowStateService.
 */
namespace Calmeria.Service.Staffing.WorkSchedule.Summary {

    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Runtime.CompilerServices;

    using DataAccess.Staffing.WorkSchedule;

    using Calmeria.Cargo;
    using Calmeria.Cargo.AsyncContext;
    using Calmeria.Cargo.Staffing.WorkSchedule.ShiftSummary;

    using Calmeria.DataAccess.Staffing.WorkSchedule;

    using SupportLibrary.Data;
    using SupportLibrary.Exceptions;
    using SupportLibrary.Extensions;
    using SupportLibrary.Helpers;
    using SupportLibrary.Logging;

    [Log]
    public class ShiftSummaryService {

        #region Fields

        /// <summary>
        /// Both collaborators are created once per service instance. Every call on them passes the
        /// transaction handle t, so they work inside the caller's transaction.
        /// </summary>
        private readonly ShiftSummarySqlDb _sqlDb = new ShiftSummarySqlDb();
        private readonly WorkScheduleRowStateService _rowStateService = new WorkScheduleRowStateService();

        #endregion

        #region Public API

        /// <summary>
        /// Set as the ErrorCode of the exception thrown when DeleteShiftSummary's final delete
        /// reports failure, so callers can match on this value rather than on the message text.
        /// </summary>
        public const string ErrorCantDeleteSummary = "The summary was not deleted";

        public void DeleteExistingAndSaveActiveSummariesForTemplate(List<int> summaryIds, long templateId, int locationId) {
            this.DeleteExistingAndSaveActiveSummariesForTemplate(summaryIds, templateId, locationId, null);
        }

        /// <summary>
        /// Replaces the user's active-summary set for this page, template and location. All
        /// existing active rows are deleted first. A requested id is then re-added only if
        /// ListShiftSummaries with WasCreatedByCurrentUser returns it. For example, ids [3, 7]
        /// where the lookup returns only 3 leave just 3 active. An empty list simply clears the
        /// set.
        /// </summary>
        internal void DeleteExistingAndSaveActiveSummariesForTemplate(List<int> summaryIds, long templateId, int locationId, ITransactionHelper transaction) {
            string userId = GetManagingUserId();
            var pageType = GetPageTypeFromContextOrFail();
            DataHelper.TransactionWrapper(
                transaction,
                t => {
                    this._sqlDb.DeleteAllActiveSummariesForUserOnPage(pageType, templateId, locationId, userId, t);
                    // The delete above has already run, so an empty list still clears the set. The
                    // guard only keeps an empty SummaryIds filter from reaching
                    // ListShiftSummaries.
                    if (summaryIds.Count > 0) {
                        this.ListShiftSummaries(new SummaryFetchOptions {
                                SummaryIds = summaryIds,
                                WasCreatedByCurrentUser = true,
                            }, t).ForEach(
                            s => { this._sqlDb.AddUsersActiveSummaryForPage(s.Id, pageType, templateId, t); });
                    }
                });
        }

        public List<ShiftSummary> ListShiftSummaries(SummaryFetchOptions options) {
            return this.ListShiftSummaries(options, null);
        }

        /// <summary>
        /// Results are scoped by the managing user id and the current page type, both read from
        /// context, together with the given options.
        /// </summary>
        internal List<ShiftSummary> ListShiftSummaries(SummaryFetchOptions options, ITransactionHelper transaction) {
            string userId = GetManagingUserId();
            var pageType = GetPageTypeFromContextOrFail();
            return DataHelper.TransactionWrapper(
                transaction,
                t => { return this._sqlDb.ListSummariesForUser(pageType, userId, options, t); });
        }

        public List<ShiftSummaryTargetCustomTemplate> ListCustomTemplateTargets(long templateId) {
            return this.ListCustomTemplateTargets(templateId, null);
        }

        /// <summary>
        /// Only the template id and the managing user id are passed down; no page type is involved
        /// here.
        /// </summary>
        internal List<ShiftSummaryTargetCustomTemplate> ListCustomTemplateTargets(long templateId, ITransactionHelper transaction) {
            string userId = GetManagingUserId();
            return DataHelper.TransactionWrapper(
                transaction,
                t => { return this._sqlDb.ListCustomTemplateTargets(templateId, userId, t); });
        }

        public List<ShiftSummaryTargetCustom> ListCustomTargets(int? summaryId) {
            return this.ListCustomTargets(summaryId, null);
        }

        /// <summary>
        /// A null summaryId is passed through unchanged; ShiftSummarySqlDb.ListCustomTargets
        /// decides what it means.
        /// </summary>
        internal List<ShiftSummaryTargetCustom> ListCustomTargets(int? summaryId, ITransactionHelper transaction) {
            string userId = GetManagingUserId();
            return DataHelper.TransactionWrapper(
                transaction,
                t => { return this._sqlDb.ListCustomTargets(summaryId, userId, t); });
        }

        public void SaveCustomTargets(List<ShiftSummaryTargetCustom> targets) {
            this.SaveCustomTargets(targets, null);
        }

        /// <summary>
        /// Validation runs before the transaction starts. A null or empty list, a duplicate date
        /// for one summary, or a past date therefore throws before any write.
        /// </summary>
        internal void SaveCustomTargets(List<ShiftSummaryTargetCustom> targets, ITransactionHelper transaction) {
            ValidateCustomTargetsForSaving(targets);
            DataHelper.TransactionWrapper(
                transaction,
                t => {
                    // Each summary's access check runs inside the loop, before its dates are
                    // cleared. If any group fails the check, the exception stops the work before
                    // AddCustomTargets is reached.
                    foreach (var summaryGrouping in targets.GroupBy(x => x.SummaryId)) {
                        this.ValidateUserHasAccessToSummary(summaryGrouping.Key, t);
                        // Each group gets only its own dates, so a summary loses its custom
                        // targets only on the dates being saved for that summary.
                        var allDaysWithTargets = summaryGrouping.Select(x => x.Date).ToList();
                        this._sqlDb.DeleteCustomTargetsOnDates(allDaysWithTargets, summaryGrouping.Key, t);
                    }
                    // All targets are inserted in one call after every group's dates were cleared.
                    // A saved date therefore replaces the summary's existing custom target on that
                    // date instead of adding a second one.
                    this._sqlDb.AddCustomTargets(targets, t);
                });
        }

        public void SaveCustomTemplateTargets(long templateId, List<ShiftSummaryTargetCustomTemplate> targets) {
            this.SaveCustomTemplateTargets(templateId, targets, null);
        }

        /// <summary>
        /// Unlike SaveCustomTargets, this replaces the user's whole set for the template: all of
        /// the user's template targets are deleted, then the new ones are inserted. Validation
        /// rejects only null, so an empty list is accepted and just clears the set.
        /// </summary>
        internal void SaveCustomTemplateTargets(long templateId, List<ShiftSummaryTargetCustomTemplate> targets, ITransactionHelper transaction) {
            ValidateCustomTemplateTargetsForSaving(targets);
            string userId = GetManagingUserId();
            DataHelper.TransactionWrapper(
                transaction,
                t => {
                    this._sqlDb.DeleteCustomTemplateTargets(templateId, userId, t);
                    if (targets.Count > 0) {
                        // Duplicates are removed so each summary is checked once. For example,
                        // targets on summaries 4, 4 and 9 check [4, 9].
                        var allSummaries = targets.Select(x => x.SummaryId).Distinct().ToList();
                        this.ValidateUserHasAccessToSummaries(allSummaries, t);
                        // Writes templateId onto each caller-supplied object, which mutates the
                        // caller's list, so inserted rows carry the argument's template id
                        // whatever the caller set.
                        targets.ForEach(x => x.TemplateId = templateId);
                        this._sqlDb.AddCustomTemplateTargets(targets, t);
                    }
                });
        }

        public void DeleteCustomTargetOnDate(int summaryId, DateTime date) {
            this.DeleteCustomTargetOnDate(summaryId, date, null);
        }

        /// <summary>
        /// Access is checked before the delete. The delete reuses the list-based method with a
        /// single date.
        /// </summary>
        internal void DeleteCustomTargetOnDate(int summaryId, DateTime date, ITransactionHelper transaction) {
            DataHelper.TransactionWrapper(
                transaction,
                t => {
                    this.ValidateUserHasAccessToSummary(summaryId, t);
                    this._sqlDb.DeleteCustomTargetsOnDates(new List<DateTime> {
                            date
                        }, summaryId, t);
                });
        }

        public void SaveShiftSummary(ShiftSummary summary) {
            this.SaveShiftSummary(summary, null);
        }

        /// <summary>
        /// Validation against the page type happens before the transaction. Inside it, the steps
        /// run in this order: ownership check, name uniqueness, saving the row, then shift types
        /// and default targets. The last two need summary.Id, which the save assigns for new
        /// summaries.
        /// </summary>
        internal void SaveShiftSummary(ShiftSummary summary, ITransactionHelper transaction) {
            var pageType = GetPageTypeFromContextOrFail();
            summary.Validate(pageType);
            string userId = GetManagingUserId();
            DataHelper.TransactionWrapper(
                transaction,
                t => {
                    // IsNew is captured before SaveSummaryWithActiveState assigns the Id. The
                    // later steps use this captured flag to decide whether existing child rows
                    // must be deleted first.
                    var wasNew = summary.IsNew;
                    this.ValidateSummaryCreatedByCurrentUser(summary.Id, wasNew, t);
                    this.ValidateSummaryNameNotInUse(summary, t);
                    this.SaveSummaryWithActiveState(summary, userId, t);
                    this.SaveSummaryShiftTypes(summary, wasNew, t);
                    this.SaveDefaultTargetsInSummary(summary, wasNew, t);
                });
        }

        public void ToggleShiftSummaryHide(int id, bool shouldHide) {
            this.ToggleShiftSummaryHide(id, shouldHide, null);
        }

        /// <summary>
        /// Hiding only applies to summaries this user can see but did not make. The lookup is
        /// limited to the one id with IsActive = true. A summary that is not IsReadonly counts as
        /// the user's own and is rejected, as is one not IsAvailableToOthers. Only then is the hide
        /// status written for this summary and user.
        /// </summary>
        internal void ToggleShiftSummaryHide(int id, bool shouldHide, ITransactionHelper transaction) {
            string userId = GetManagingUserId();
            DataHelper.TransactionWrapper(
                transaction,
                t => {
                    var res = this.ListShiftSummaries(new SummaryFetchOptions {
                            SummaryIds = new List<int>(1) {
                                id
                            },
                            IsActive = true,
                        }, t);
                    if (!res.Any()) {
                        throw new ValidationException("Summary not found!") { ResourceName = "ValidationFailure" };
                    }
                    var summary = res[0];
                    if (!summary.IsReadonly) {
                        throw new ValidationException("Can't hide your own summary!") { ResourceName = "ValidationFailure" };
                    }
                    if (!summary.IsAvailableToOthers) {
                        throw new ValidationException("Can't hide summary that's unavailable to current user!") { ResourceName = "ValidationFailure" };
                    }
                    this._sqlDb.UpsertSummaryHideStatus(id, userId, shouldHide, t);
                });
        }

        public void DeleteUsersSummaryData(string userId) {
            this.DeleteUsersSummaryData(userId, null);
        }

        /// <summary>
        /// The target user comes from the argument, not from the identity in context, and no access
        /// check runs.
        /// </summary>
        internal void DeleteUsersSummaryData(string userId, ITransactionHelper transaction) {
            DataHelper.TransactionWrapper(
                transaction,
                t => {
                    // Delete related stuff, then setups
                    this._sqlDb.DeleteShiftSummaryHideStatusForUser(userId, t);

                    this._sqlDb.DeleteShiftSummaryActiveForUser(userId, t);
                    this._sqlDb.DeleteCustomTargetsForUser(userId, t);
                    this._sqlDb.DeleteCustomTemplateTargetsForUser(userId, t);
                    this._sqlDb.DeleteShiftSummaryDefaultTargetsForUser(userId, t);
                    this._sqlDb.DeleteShiftSummarySelectionForUser(userId, t);

                    // Summaries are removed only after every user-keyed row that relates to them.
                    this._sqlDb.DeleteSummariesForUser(userId, t);
                });
        }

        public void DeleteShiftSummary(int summaryId) {
            this.DeleteShiftSummary(summaryId, null);
        }

        /// <summary>
        /// Child rows are removed first, then the summary row itself, filtered by the managing user
        /// id. Row states are cleared only after that delete succeeds, because a failed delete
        /// throws before reaching them.
        /// </summary>
        internal void DeleteShiftSummary(int summaryId, ITransactionHelper transaction) {
            string userId = GetManagingUserId();
            DataHelper.TransactionWrapper(
                transaction,
                t => {
                    // Passing false as wasNew forces the access check to run.
                    this.ValidateSummaryCreatedByCurrentUser(summaryId, false, t);

                    this._sqlDb.DeleteShiftSummaryHideStatus(summaryId, t);
                    this._sqlDb.DeleteShiftSummaryActive(summaryId, t);
                    this._sqlDb.DeleteDefaultTargetsForSummary(summaryId, t);
                    this._sqlDb.DeleteCustomTargetsForSummary(summaryId, t);
                    this._sqlDb.DeleteCustomTemplateTargetsForSummary(summaryId, t);
                    this._sqlDb.DeleteSummaryShiftTypes(summaryId, t);

                    // A false result from TryDeleteSummaryOfId turns into a ValidationException
                    // carrying ErrorCantDeleteSummary.
                    if (!this._sqlDb.TryDeleteSummaryOfId(summaryId, userId, t)) {
                        throw new ValidationException("Summary not deleted") {
                                ErrorCode = ErrorCantDeleteSummary,
                                ResourceName = "ValidationFailure",
                            };
                    }

                    // Delete the row states for the summary
                    this._rowStateService.DeleteRowStatesForSummary(summaryId, t);
                });
        }

        #endregion

        #region Private helpers

        private void ValidateUserHasAccessToSummary(int summaryId, ITransactionHelper t) {
            this.ValidateUserHasAccessToSummaries(new List<int> {
                    summaryId
                }, t);
        }

        /// <summary>
        /// One query covers the whole list. A single false result from
        /// DoesUserHaveAccessToSummaries rejects the entire call.
        /// </summary>
        private void ValidateUserHasAccessToSummaries(List<int> summaryIds, ITransactionHelper t) {
            string userId = GetManagingUserId();
            if (!this._sqlDb.DoesUserHaveAccessToSummaries(userId, summaryIds, t)) {
                throw new ValidationException("User doesnt have access to summary") { ResourceName = "ValidationFailure" };
            }
        }

        /// <summary>
        /// Null is rejected but an empty list is accepted, which lets SaveCustomTemplateTargets
        /// clear a template. Duplicates are keyed on (DayNr, SummaryId): two targets for summary 5
        /// on DayNr 1 throw, while DayNr 1 for summaries 5 and 6 passes. Each target's own Validate
        /// then runs.
        /// </summary>
        private static void ValidateCustomTemplateTargetsForSaving(List<ShiftSummaryTargetCustomTemplate> targets) {
            if (targets == null) {
                throw new ValidationException("No targets found");
            }
            if (targets.GroupBy(x => new {
                    x.DayNr,
                    x.SummaryId
                }).Any(x => x.Count() > 1)) {
                throw new ValidationException("Only one target per day nr");
            }
            targets.ForEach(x => x.Validate());
        }

        /// <summary>
        /// Stricter than the template check: null and empty lists both throw, and duplicates are
        /// keyed on (Date, SummaryId).
        /// </summary>
        private static void ValidateCustomTargetsForSaving(List<ShiftSummaryTargetCustom> targets) {
            if (targets.IsNullOrEmpty()) {
                throw new ValidationException("No targets found") { ResourceName = "ValidationFailure" };
            }
            if (targets.GroupBy(x => new {
                    x.Date,
                    x.SummaryId
                }).Any(x => x.Count() > 1)) {
                throw new ValidationException("Only one target per date") { ResourceName = "ValidationFailure" };
            }
            // Dates are compared with TimeProvider's Today(). A target dated today passes, while
            // one dated yesterday throws.
            if (targets.Exists(x => x.Date < TimeProvider.CurrentTime.Today())) {
                throw new ValidationException("A target cant exist on a past date") { ResourceName = "ValidationFailure" };
            }
            targets.ForEach(x => x.Validate());
        }

        /// <summary>
        /// Inserts or updates the summary row first, then maintains its active state for the page.
        /// Only WorkScheduleOverview can hold an active summary; an active summary on any other
        /// page throws InvalidOperationException. On Overview, an existing summary that is inactive
        /// loses its active row. An active summary, new or existing, gets an active row with no
        /// template. A new inactive summary gets neither.
        /// </summary>
        private void SaveSummaryWithActiveState(ShiftSummary summary, string userId, ITransactionHelper t) {
            var wasNew = summary.IsNew;
            if (wasNew) {
                // The id returned by the insert is written back onto the summary, so later steps
                // and the caller see it.
                summary.Id = this._sqlDb.AddShiftSummary(summary, userId, t);
            } else {
                this._sqlDb.UpdateShiftSummary(summary, userId, t);
            }
            var pageType = GetPageTypeFromContextOrFail();
            const WebHovedMenyEnum availableForNewPages = WebHovedMenyEnum.WorkScheduleOverview;
            if (summary.IsActive && pageType != availableForNewPages) {
                throw new InvalidOperationException("Cant set a summary active if the page type isnt supported");
            }
            if (pageType == availableForNewPages) {
                if (!wasNew && !summary.IsActive) {
                    this._sqlDb.DeleteUsersActiveSummaryForPage(summary.Id, pageType, t);
                } else if (summary.IsActive) {
                    this._sqlDb.AddUsersActiveSummaryForPage(summary.Id, pageType, null, t);
                }
            }
        }

        /// <summary>
        /// Passes the two page types this service accepts, Overview and Templates, to
        /// AsyncContextHelper.
        /// </summary>
        private static WebHovedMenyEnum GetPageTypeFromContextOrFail() {
            return AsyncContextHelper.GetPageTypeFromContextOrFail(new List<WebHovedMenyEnum> {
                WebHovedMenyEnum.WorkScheduleOverview,
                WebHovedMenyEnum.WorkScheduleTemplates,
            });
        }

        /// <summary>
        /// Existing summaries have their default targets replaced wholesale: they are deleted, then
        /// re-added. New summaries have nothing to delete. An empty DefaultTargets list leaves the
        /// summary with none.
        /// </summary>
        private void SaveDefaultTargetsInSummary(ShiftSummary summary, bool wasNew, ITransactionHelper t) {
            if (!wasNew) {
                this._sqlDb.DeleteDefaultTargetsForSummary(summary.Id, t);
            }

            if (summary.DefaultTargets.Count > 0) {
                // summary.Id is already set at this point, including for new summaries, so each
                // converted target links to the stored row.
                var targets = summary.DefaultTargets.Select(x => ShiftSummaryTargetDefaultDAL.ForSummaryId(x, summary.Id)).ToList();
                this._sqlDb.AddDefaultTargets(targets, t);
            }
        }

        /// <summary>
        /// Uses the same delete-then-insert pattern. The location check runs after the delete and
        /// throws if any shift type belongs to another location. Unlike default targets,
        /// AddSummaryShiftTypes is called even when the list is empty.
        /// </summary>
        private void SaveSummaryShiftTypes(ShiftSummary summary, bool wasNew, ITransactionHelper t) {
            if (!wasNew) {
                this._sqlDb.DeleteSummaryShiftTypes(summary.Id, t);
            }
            if (!this._sqlDb.ValidateShiftTypesBelongToLocationId(summary.LocationId, summary.ShiftTypes.Select(x => x.ShiftTypeId).ToList(), t)) {
                throw new ValidationException("All shift types must belong to the same location as the summary");
            }
            var shiftTypes = summary.ShiftTypes.Select(x => ShiftTypeInSummaryDAL.ForSummaryId(x, summary.Id)).ToList();
            this._sqlDb.AddSummaryShiftTypes(shiftTypes, t);
        }

        /// <summary>
        /// A null or empty BrukerId throws, which stops every method that needs a managing user
        /// before it does any work.
        /// </summary>
        private static string GetManagingUserId() {
            var managingUserId = AuditLogService.GetIdentity().BrukerId;
            if (string.IsNullOrEmpty(managingUserId)) {
                throw new ValidationException("Only managing users can save setups");
            }
            return managingUserId;
        }

        /// <summary>
        /// Names must be unique within the location, compared trimmed and case-insensitively, so
        /// "Night " and "night" collide. The summary's own Id is excluded, so saving it under its
        /// current name passes.
        /// </summary>
        private void ValidateSummaryNameNotInUse(ShiftSummary summary, ITransactionHelper t) {
            var all = this.ListShiftSummaries(
                    new SummaryFetchOptions {
                        LocationId = summary.LocationId,
                        GetAllInLocation = true,
                    }, t)
                .Where(x => x.Id != summary.Id)
                .ToList();
            if (all.Count == 0) {
                return;
            }
            var summaryNameSanitized = summary.Name.Trim().ToLowerInvariant();
            if (all.Exists(x => x.Name.Trim().ToLowerInvariant() == summaryNameSanitized)) {
                throw new ValidationException("Summary name is not unique") { ResourceName = "SummaryNameMustBeUnique" };
            }
        }

        /// <summary>
        /// New summaries have no stored row and skip the check. For existing ids, this runs only
        /// the access check in ValidateUserHasAccessToSummary.
        /// </summary>
        private void ValidateSummaryCreatedByCurrentUser(int summaryId, bool wasNew, ITransactionHelper t) {
            if (wasNew) {
                return;
            }
            this.ValidateUserHasAccessToSummary(summaryId, t);
        }

        #endregion
    }

}
