/*
 * Works out, in one pass inside the constructor, whether adding or editing an employee position is
 * allowed and which ordered list of PositionChangeAction steps would apply it. The constructor
 * routes new positions to ProcessNewPosition and edited ones to ProcessUpdatedPosition. Both look
 * for other positions with the same CorrelationId that overlap or directly border the changed
 * dates, then add move, shrink, grow, delete, add and in-result update actions, plus employee
 * start or end growth. Any failed check goes through Fail, which sets IsLegalChange and
 * FailReason; whether processing stops depends on the caller returning after it. At the end the
 * actions are de-duplicated and sorted by Priority, and callers read CanExecuteActions, Actions,
 * FailReason and Log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.Employee;
using Calmeria.Resources;

namespace Calmeria.Cargo.Ansatt
{
    /// <summary>
    /// Immutable result object: every public value is computed in the constructor, and the private
    /// setters are written only by the processing methods it calls. A new instance must be built
    /// for each proposed change.
    /// </summary>
    [Serializable]
    public class EmployeePositionHelper
    {
        #region Public properties

        /// <summary>
        /// Employee snapshot before the change; its AllPositions list is the only source searched
        /// for overlapping, bordering and original positions.
        /// </summary>
        public EmployeeCargo OriginalEmployee { get; }

        /// <summary>
        /// Holds information about the updated position
        /// </summary>
        public EmployeePositionCargoWithRelations NewOrUpdatedPosition { get; }

        /// <summary>
        /// Holds information about the original position. Null if this is a new position.
        /// </summary>
        public EmployeePositionCargo OriginalPosition { get; private set; }

        /// <summary>
        /// List of Position Id's that user does not have access to.
        /// </summary>
        public List<long> NonAssignedPositions { get; }

        /// <summary>
        /// True if this is a new position that overlaps an existing position
        /// </summary>
        public bool OverLapsExistingPosition { get; private set; } = false;

        /// <summary>
        /// If the new position overlaps another position this is that position
        /// </summary>
        public EmployeePositionCargo OverlappedPosition { get; private set; }

        /// <summary>
        /// Position bordering the original position start, i.e. the position on the day before it.
        /// </summary>
        public EmployeePositionCargo BorderPositionStart { get; private set; }

        /// <summary>
        /// Position bordering the original position end, i.e. the position on the day after it.
        /// </summary>
        public EmployeePositionCargo BorderPositionEnd { get; private set; }

        /// <summary>
        /// Returns true if the position edited borders at least one position.
        /// </summary>
        public bool HasBorderPosition => BorderPositionStart != null || BorderPositionEnd != null;

        /// <summary>
        /// True if the changes made to the position shrinks it at any end
        /// </summary>
        public bool ShrinkOptionsRequired => IsShrinking;

        /// <summary>
        /// True for any option other than None, including RejectHistoricalChanges.
        /// </summary>
        public bool ShrinkOptionsProvided => _shrinkOptions != PositionShrinkOptions.None;

        /// <summary>
        /// Example: an edit that moves the end date earlier, with options left at None, passes
        /// validation but still returns false here, because a shrink needs an explicit choice of
        /// what happens to the freed days.
        /// </summary>
        public bool CanExecuteActions => IsLegalChange && (!ShrinkOptionsRequired || ShrinkOptionsProvided);

        /// <summary>
        /// Returns Later if position start is shrinking, Earlier if position start is growing, None if no change or if position is updated at end only.
        /// </summary>
        public DateChange PositionStartChange
        {
            get
            {
                // PositionDateChangeType holds a single value, and ProcessUpdatedPosition
                // classifies the end after the start. When both ends change, which is only
                // reachable with position history disabled, the end classification overwrites the
                // start one and this returns None.
                switch (PositionDateChangeType)
                {
                    case DateChangeType.ShrinkStart:
                        return DateChange.Later;
                    case DateChangeType.GrowStart:
                        return DateChange.Earlier;
                    default:
                        return DateChange.None;
                }
            }
        }

        /// <summary>
        /// Returns Later if position end is growing, Earlier if position end is shrinking, None if no change or if position is updated at start only.
        /// </summary>
        public DateChange PositionEndChange
        {
            get
            {
                // For a new position PositionDateChangeType is never assigned, so this falls to
                // the default branch unless the enum's default value is ShrinkEnd or GrowEnd.
                switch (PositionDateChangeType)
                {
                    case DateChangeType.ShrinkEnd:
                        return DateChange.Earlier;
                    case DateChangeType.GrowEnd:
                        return DateChange.Later;
                    default:
                        return DateChange.None;
                }
            }
        }

        /// <summary>
        /// Returns Growing if position end or position start is growing, Shrinking if position end or position start is shrinking, None if no change.
        /// </summary>
        public PositionSizeChange PositionSizeChange
        {
            get
            {
                // Maps the single recorded change type to a direction and ignores which end moved.
                switch (PositionDateChangeType)
                {
                    case DateChangeType.GrowStart:
                    case DateChangeType.GrowEnd:
                        return PositionSizeChange.Growing;
                    case DateChangeType.ShrinkStart:
                    case DateChangeType.ShrinkEnd:
                        return PositionSizeChange.Shrinking;
                    default:
                        return PositionSizeChange.None;
                }
            }
        }

        /// <summary>
        /// Earlier if employee startdate is moved back in time, None if no change
        /// </summary>
        public DateChange EmployementStartChange { get; private set; }

        /// <summary>
        /// Later if employee enddate is moved forward in time, None if no change
        /// </summary>
        public DateChange EmploymentEndChange { get; private set; }

        /// <summary>
        /// True if this is a new position
        /// </summary>
        public bool IsNewPosition { get; }

        /// <summary>
        /// Assigned only in ProcessUpdatedPosition, once for the start comparison and possibly
        /// again for the end comparison.
        /// </summary>
        public DateChangeType PositionDateChangeType { get; private set; }
        public DateChangeType EmploymentDateChangeType { get; private set; }
        public DateChangeType EmployeeDateChangeType { get; private set; }

        /// <summary>
        /// The constructor replaces this list at its end with a de-duplicated copy ordered by
        /// Priority. The order in which the processing methods add actions therefore does not
        /// decide execution order. Which actions count as duplicates depends on the equality
        /// defined by the action types.
        /// </summary>
        public List<PositionChangeAction> Actions { get; } = new List<PositionChangeAction>();

        /// <summary>
        /// Empty unless validation fails,
        /// in which case it will have the reason for the failure.
        /// </summary>
        public string FailReason { get; private set; } = "";

        /// <summary>
        /// Starts true, and only Fail sets it to false. No code path sets it back.
        /// </summary>
        public bool IsLegalChange { get; private set; } = true;

        /// <summary>
        /// Log of calculations made in order to produce the result, in the form of order added.
        /// Used for debugging purposes.
        /// </summary>
        public List<string> Log { get; } = new List<string>();

        /// <summary>
        /// Set only for edits to existing positions, and at most one of IsShrinking and IsGrowing
        /// is true, since both derive from the single PositionDateChangeType.
        /// </summary>
        public bool IsShrinking { get; private set; }

        public bool IsGrowing { get; private set; }

        /// <summary>
        /// Both flags are read from the change-type mapping, so for a new position they reflect
        /// only PositionDateChangeType's default value.
        /// </summary>
        public bool StartDateMovedBackInTime => PositionStartChange == DateChange.Earlier;

        public bool EndDateMovedForwardInTime => PositionEndChange == DateChange.Later;

        public string LastUpdatedBy { get; }

        #endregion

        #region Fields

        /// <summary>
        /// Date-only reference point, compared against position start and end dates only in the
        /// RejectHistoricalChanges cases of ProcessShrinkingPosition.
        /// </summary>
        private readonly DateTime _today;
        /// <summary>
        /// Caller's choice of how the days freed by a shrink are handled. It is also consulted when
        /// validating overlaps, where RejectHistoricalChanges refuses any change that touches
        /// another position.
        /// </summary>
        private readonly PositionShrinkOptions _shrinkOptions;

        #endregion
        
        /// <summary>
        /// Does all work up front. After the fields are set it runs exactly one processing path,
        /// and only then normalizes Actions. A failure does not throw; it leaves IsLegalChange
        /// false and FailReason filled, and Log records each decision in order.
        /// </summary>
        public EmployeePositionHelper(EmployeeCargo originalEmployee,
            EmployeePositionCargoWithRelations newOrUpdatedPosition,
            string lastUpdatedBy,
            PositionShrinkOptions shrinkoptions = PositionShrinkOptions.None,
            List<long> nonAssignedPositions = null,
            bool isPositionHistoryEnabled = true,
            DateTime? today = null)
        {
            // The position's own IsNew flag, not the shape of the employee data, decides which
            // processing path runs.
            IsNewPosition = newOrUpdatedPosition.IsNew;
            _shrinkOptions = shrinkoptions;

            OriginalEmployee = originalEmployee;
            NewOrUpdatedPosition = newOrUpdatedPosition;
            // Substituting an empty list lets the later Contains and Exists calls run without null
            // checks.
            NonAssignedPositions = nonAssignedPositions ?? new List<long>();
            // Time of day is removed so the day comparisons in the historical-change checks are
            // not shifted by the hour. Without an argument the machine's local date is used.
            _today = today.HasValue ? today.Value.Date : DateTime.Today;
            LastUpdatedBy = lastUpdatedBy;

            // The log keeps its entries in insertion order, so these two header lines always come
            // first.
            Log.Add($"IsNewPosition: {IsNewPosition}");
            Log.Add($"Shrinkoptions: {shrinkoptions}");

            // Edits need the original position found by PositionId, while new positions only need
            // overlap and border checks.
            if (!IsNewPosition)
                ProcessUpdatedPosition(originalEmployee, isPositionHistoryEnabled);
            else
                ProcessNewPosition(originalEmployee);

            // Runs after processing, so it also reorders actions produced before a failure;
            // callers must check CanExecuteActions rather than rely on the list being empty.
            Actions = Actions.Distinct().OrderBy(x => x.Priority).ToList();
        }

        /// <summary>
        /// Validates the new position against existing positions with the same correlation, plans
        /// how to take over any overlapped part, refreshes in-results at both borders, and grows
        /// the employee's dates if the position reaches outside them.
        /// </summary>
        private void ProcessNewPosition(EmployeeCargo originalEmployee)
        {
            var pos = NewOrUpdatedPosition;
            var startDate = pos.SanitizedStartDate;
            var endDate = pos.SanitizedEndDate;
            // Materialized once because the result is indexed, counted and passed on several
            // times.
            var affectedPositions = ListAffectedPositions(originalEmployee, startDate, endDate).ToArray();

            // A failed validation stops here, so no border or employment actions are added for an
            // invalid new position.
            if (!ValidateAffectedPositions(affectedPositions))
                return;

            if (affectedPositions.Any())
                ProcessAffectedPositions(affectedPositions, pos);

            // The neighbour ending the day before the new start gets no action of its own; the
            // in-result update is recorded on the new position itself. The unsanitized StartDate
            // is used for the day arithmetic.
            if (GetBorderingPosition(originalEmployee, pos.StartDate.AddDays(-1), pos.CorrelationId) != null)
                Actions.Add(new UpdateInResultOnPosition(pos.PositionId));

            // An open-ended position has no following day, and adding a day to DateTime.MaxValue
            // would throw ArgumentOutOfRangeException.
            if (pos.SanitizedEndDate.Date != DateTime.MaxValue.Date)
            {
                var borderEnd =
                    GetBorderingPosition(originalEmployee, pos.SanitizedEndDate.AddDays(1), pos.CorrelationId);
                if (borderEnd != null)
                    Actions.Add(new UpdateInResultOnPosition(borderEnd.PositionId));
            }

            // Uses the new position's own range, unlike the update path, which uses the union of
            // the old and new ranges.
            SetEmploymentChanges(originalEmployee, pos.SanitizedStartDate, pos.SanitizedEndDate);
        }

        /// <summary>
        /// Plans the takeover of the single overlapping position; ValidateAffectedPositions has
        /// already refused more than one. Example with existing 1–31 Mar: new 1 Feb–30 Apr engulfs
        /// it; new 10–20 Mar sits strictly inside and fails; new 1 Feb–10 Mar takes 1–10 Mar and
        /// leaves 11–31 Mar; new 20 Mar–30 Apr takes 20–31 Mar and leaves 1–19 Mar.
        /// </summary>
        private void ProcessAffectedPositions(EmployeePositionCargo[] affectedPositions,
            EmployeePositionCargoWithRelations newPosition)
        {
            // Recorded before the branch checks, so these properties are set even when the
            // in-between case then fails.
            var position = affectedPositions[0];
            OverLapsExistingPosition = true;
            OverlappedPosition = position;

            // Existing range lies completely within the new one: all its data moves across and the
            // emptied position is deleted.
            if (position.SanitizedStartDate >= newPosition.SanitizedStartDate &&
                position.SanitizedEndDate <= newPosition.SanitizedEndDate)
            {
                Actions.Add(new MoveDataBetweenPositions(position.PositionId, newPosition.PositionId,
                    position.SanitizedStartDate, position.SanitizedEndDate,
                    "New position overlaps existing position. moving data to new position."));
                Actions.Add(new DeletePosition(position.PositionId,
                    "Deleting existing position that was entirely overlapped by updated position."));
            }
            else if (newPosition.SanitizedStartDate > position.SanitizedStartDate &&
                     newPosition.SanitizedEndDate < position.SanitizedEndDate)
            {
                // A new position strictly inside an existing one would split it in two, which
                // these actions cannot express.
                Fail(FailReasons.InBetweenPosition, position.PositionId);
            }
            else if (newPosition.SanitizedStartDate <= position.SanitizedStartDate)
            {
                // The new position starts on or before the existing one and ends inside it. Its
                // first part, up to the new end, moves across and the remainder starts the day
                // after the new end. An equal start with an earlier end also lands here.
                Actions.Add(new MoveDataBetweenPositions(position.PositionId,
                    newPosition.PositionId, position.StartDate,
                    newPosition.EndDate, "New position overlaps existing position. moving data to New position."));

                Actions.Add(new ShrinkPosition(position.PositionId, newPosition.EndDate.AddDays(1), position.EndDate,
                    "Shrinking the existing position that is being overlapped by the new position."));
            }
            else
            {
                // Last remaining case: the new position starts inside the existing one and runs
                // past its end, so the tail from the new start moves across and the existing
                // position now ends the day before.
                Actions.Add(new MoveDataBetweenPositions(position.PositionId,
                    newPosition.PositionId, newPosition.StartDate,
                    position.EndDate, "New position overlaps existing position. moving data to updated position."));

                Actions.Add(new ShrinkPosition(position.PositionId, position.StartDate,
                    newPosition.StartDate.AddDays(-1),
                    "Shrinking the existing position that is being overlapped by the new position."));
                // Only this case, where the existing position now ends right before the new start,
                // records an in-result update on the new position.
                Actions.Add(new UpdateInResultOnPosition(newPosition.PositionId));
            }
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure wins: more than one overlap, then
        /// missing access to the single overlap, then the RejectHistoricalChanges option. An empty
        /// array always passes.
        /// </summary>
        private bool ValidateAffectedPositions(EmployeePositionCargo[] affectedPositions)
        {
            // Example: overlaps with ids 7 and 9 give Fail parameters 2 and "7,9", the count and
            // the joined id list.
            if (affectedPositions.Length > 1)
            {
                Fail(FailReasons.MultipleAffectedPositions, affectedPositions.Length,
                    string.Join(",", affectedPositions.Select(x => x.PositionId)));
                return false;
            }

            if (affectedPositions.Any() && NonAssignedPositions.Contains(affectedPositions[0].PositionId))
            {
                Fail(FailReasons.UserDoesNotHaveAccessToAffectedPosition, affectedPositions.Length,
                    string.Join(",", affectedPositions.Select(x => x.PositionId)));
                return false;
            }

            // With this option any overlap counts as a historical change, whatever its dates.
            if (affectedPositions.Any() && _shrinkOptions == PositionShrinkOptions.RejectHistoricalChanges)
            {
                Fail(FailReasons.RejectHistoricalChangesAndAffectsOtherPositions);
                return false;
            }


            return true;
        }

        /// <summary>
        /// Finds the position active on the given date that shares the correlation id. Null or
        /// empty correlation ids never match. SingleOrDefault throws InvalidOperationException if
        /// two such positions cover the same date.
        /// </summary>
        private static EmployeePositionCargo GetBorderingPosition(EmployeeCargo employee, DateTime date,
            string correlationId)
        {
            EmployeePositionCargo position = null;

            if (!string.IsNullOrEmpty(correlationId))
            {
                position = employee.AllPositions.GetPositionsAtDate(date)
                    .SingleOrDefault(x => x.CorrelationId == correlationId);
            }

            return position;
        }

        /// <summary>
        /// Compares the edited position with its stored original, classifies which end moved and in
        /// which direction, finds the neighbouring and overlapping positions, then hands off to the
        /// shrink or grow planner. An unchanged position adds no actions.
        /// </summary>
        private void ProcessUpdatedPosition(EmployeeCargo originalEmployee, bool isPositionHistoryEnabled = true)
        {
            var updatedPosition = NewOrUpdatedPosition;

            // First throws InvalidOperationException if the edited PositionId is not among the
            // employee's positions.
            OriginalPosition = originalEmployee.AllPositions.First(x => x.PositionId == updatedPosition.PositionId);

            #region Prerequisites

            // When position history is disabled none of these range checks run, so both ends may
            // change at once or the range may jump entirely past the old one.
            if (isPositionHistoryEnabled)
            {
                Log.Add($@"Update to existing Position with position id {OriginalPosition.PositionId},
                        {OriginalPosition.SanitizedStartDate.ToShortDateString()} - {OriginalPosition.SanitizedEndDate.ToShortDateString()}");

                // Only one end may move per edit. Example: 1–31 Mar edited to 5–25 Mar fails here.
                if (OriginalPosition.SanitizedStartDate != updatedPosition.SanitizedStartDate &&
                    OriginalPosition.SanitizedEndDate != updatedPosition.SanitizedEndDate)
                {
                    Fail(FailReasons.ChangePositionStartAndEndSameTime);
                    return;
                }

                // Example: original 10–31 Mar with the new end set to 5 Mar would leave no day of
                // the original range.
                if (updatedPosition.SanitizedEndDate < OriginalPosition.SanitizedStartDate)
                {
                    Fail(FailReasons.PositionEndDateBeforeStart);
                    return;
                }

                // Example: original 1–20 Mar with the new start set to 25 Mar.
                if (updatedPosition.SanitizedStartDate > OriginalPosition.SanitizedEndDate)
                {
                    Fail(FailReasons.PositionStartDateAfterEnd);
                    return;
                }
            }

            #endregion

            #region Determine data dates

            // The data window is the union of the old and new ranges. Example: original 1–31 Mar;
            // editing the start to 15 Feb gives 15 Feb–31 Mar and GrowStart, while editing the end
            // to 20 Mar keeps 1–31 Mar and gives ShrinkEnd.
            DateTime dataImpactedStartDate;

            if (updatedPosition.SanitizedStartDate < OriginalPosition.SanitizedStartDate)
            {
                dataImpactedStartDate = updatedPosition.SanitizedStartDate;
                Log.Add(
                    $"Updated position has startdate moved back in time from {OriginalPosition.StartDate} to {updatedPosition.StartDate}");
                PositionDateChangeType = DateChangeType.GrowStart;
            }
            else
            {
                dataImpactedStartDate = OriginalPosition.SanitizedStartDate;
                if (updatedPosition.SanitizedStartDate > OriginalPosition.SanitizedStartDate)
                {
                    Log.Add(
                        $"Updated position startdate moved forward in time from {OriginalPosition.SanitizedStartDate} to {updatedPosition.SanitizedStartDate}");
                    PositionDateChangeType = DateChangeType.ShrinkStart;
                }
                else
                {
                    Log.Add("Updated position startdate is unchanged.");
                }
            }

            // The end is classified after the start, so a change found here replaces any start
            // classification made above.
            DateTime dataImpactedEndDate;
            if (updatedPosition.SanitizedEndDate > OriginalPosition.SanitizedEndDate)
            {
                dataImpactedEndDate = updatedPosition.SanitizedEndDate;
                Log.Add(
                    $"Updated position has enddate moved forward in time from {OriginalPosition.SanitizedEndDate} to {updatedPosition.SanitizedEndDate}");
                PositionDateChangeType = DateChangeType.GrowEnd;
            }
            else
            {
                dataImpactedEndDate = OriginalPosition.SanitizedEndDate;
                if (updatedPosition.SanitizedEndDate < OriginalPosition.SanitizedEndDate)
                {
                    Log.Add(
                        $"Updated position enddate moved back in time from {OriginalPosition.SanitizedEndDate} to {updatedPosition.SanitizedEndDate}");
                    PositionDateChangeType = DateChangeType.ShrinkEnd;
                }
                else
                {
                    Log.Add("Updated position enddate is unchanged.");
                }
            }

            #endregion

            // Neighbours are searched around the original dates, not the edited ones, because a
            // shrink hands the freed days to whatever bordered the old range.
            BorderPositionStart = GetBorderingPosition(originalEmployee, OriginalPosition.StartDate.AddDays(-1),
                updatedPosition.CorrelationId);
            // Exact comparison with DateTime.MaxValue; anything earlier is treated as having a
            // following day to search.
            BorderPositionEnd = OriginalPosition.SanitizedEndDate == DateTime.MaxValue
                ? null
                : GetBorderingPosition(originalEmployee, OriginalPosition.EndDate.AddDays(1),
                    updatedPosition.CorrelationId);

            // An unchanged position sets neither flag and so skips both planners below.
            if (PositionDateChangeType == DateChangeType.ShrinkStart ||
                PositionDateChangeType == DateChangeType.ShrinkEnd)
            {
                IsShrinking = true;
            }
            else if (PositionDateChangeType == DateChangeType.GrowStart ||
                     PositionDateChangeType == DateChangeType.GrowEnd)
            {
                IsGrowing = true;
            }

            // The original position is excluded, so only other same-correlation positions inside
            // the union window count. Shrinking never reaches beyond the original range.
            var affectedPositions = ListAffectedPositions(originalEmployee, dataImpactedStartDate, dataImpactedEndDate,
                OriginalPosition).ToArray();

            if (affectedPositions.Length > 1)
            {
                Fail(FailReasons.MultipleAffectedPositions, affectedPositions.Length,
                    string.Join(",", affectedPositions.Select(x => x.PositionId)));
                return;
            }

            // When nothing overlaps, access is checked on the edited position itself.
            if (NonAssignedPositions.Exists(pos =>
                pos == (affectedPositions.Any() ? affectedPositions[0].PositionId : OriginalPosition.PositionId)))
            {
                Fail(FailReasons.UserDoesNotHaveAccessToAffectedPosition, affectedPositions.Length,
                    string.Join(",", affectedPositions.Select(x => x.PositionId)));
                return;
            }

            // This branch does not return, so the shrink or grow actions are still added below
            // while IsLegalChange is already false.
            if (_shrinkOptions == PositionShrinkOptions.RejectHistoricalChanges && affectedPositions.Any())
            {
                Fail(FailReasons.RejectHistoricalChangesAndAffectsOtherPositions);
            }

            // The shrink planner receives no affected positions; only the grow planner takes over
            // overlapped data.
            if (IsShrinking)
                ProcessShrinkingPosition(updatedPosition);

            if (IsGrowing)
                ProcessGrowingPosition(updatedPosition, affectedPositions, originalEmployee, dataImpactedStartDate,
                    dataImpactedEndDate);
        }

        /// <summary>
        /// Chooses between plain growth and takeover of an overlapped neighbour, grows the
        /// employee's dates to the union window, then records the grow action.
        /// </summary>
        private void ProcessGrowingPosition(EmployeePositionCargoWithRelations updatedPosition,
            EmployeePositionCargo[] affectedPositions, EmployeeCargo originalEmployee,
            DateTime impactedStartDate, DateTime impactedEndDate)
        {
            if (!affectedPositions.Any())
                AddActionsForGrowingPosition(updatedPosition, originalEmployee);
            else
                AddActionsForGrowingPositionOverlappingWithOthers(updatedPosition, affectedPositions,
                    originalEmployee);

            SetEmploymentChanges(originalEmployee, impactedStartDate, impactedEndDate);

            // Added last here, but the final Priority sort decides where it runs.
            Actions.Add(new GrowPosition(updatedPosition.PositionId, updatedPosition.StartDate,
                updatedPosition.EndDate, "The updated position is growing."));
        }

        /// <summary>
        /// The original start date tells on which side the overlapped position lies: if it starts
        /// before the original, the growth went backwards into it.
        /// </summary>
        private void AddActionsForGrowingPositionOverlappingWithOthers(
            EmployeePositionCargoWithRelations updatedPosition, EmployeePositionCargo[] affectedPositions,
            EmployeeCargo originalEmployee)
        {
            var existingPosition = affectedPositions[0];

            if (OriginalPosition.SanitizedStartDate > existingPosition.SanitizedStartDate)
            {
                AddActionsForGrowingPositionImpactingEarlierPosition(updatedPosition, originalEmployee,
                    existingPosition);
            }
            else
            {
                AddActionsForGrowingPositionImpactingLaterPosition(updatedPosition, originalEmployee,
                    existingPosition);
            }
        }

        /// <summary>
        /// Example: original 1–31 Mar, later position 1–30 Apr, end edited to 15 Apr. Data for 1–15
        /// Apr moves to the edited position and the later one is shrunk to 16–30 Apr. An end on or
        /// past 30 Apr engulfs it instead.
        /// </summary>
        private void AddActionsForGrowingPositionImpactingLaterPosition(
            EmployeePositionCargoWithRelations updatedPosition, EmployeeCargo originalEmployee,
            EmployeePositionCargo existingPosition)
        {
            if (updatedPosition.SanitizedEndDate >= existingPosition.SanitizedEndDate)
            {
                AddActionsForGrowingPositionEngulfingExistingPosition(originalEmployee, updatedPosition,
                    existingPosition);
            }
            else
            {
                Actions.Add(new MoveDataBetweenPositions(existingPosition.PositionId, updatedPosition.PositionId,
                    existingPosition.StartDate, updatedPosition.EndDate,
                    $@"Moving data from the overlapped position {existingPosition.PositionId} in the
                            date range {existingPosition.StartDate} - {updatedPosition.EndDate} to the edited position {updatedPosition.PositionId}"));

                Actions.Add(new UpdateInResultOnPosition(existingPosition.PositionId));

                Actions.Add(new ShrinkPosition(existingPosition.PositionId,
                    updatedPosition.EndDate.AddDays(1), existingPosition.EndDate,
                    $"Shrinking overlapped position {existingPosition.PositionId} to new date range {updatedPosition.EndDate.AddDays(1)} - {existingPosition.EndDate}"));
            }
        }

        /// <summary>
        /// Moves the whole overlapped range, deletes the emptied position, and refreshes in-results
        /// on whatever now borders the new end.
        /// </summary>
        private void AddActionsForGrowingPositionEngulfingExistingPosition(EmployeeCargo originalEmployee,
            EmployeePositionCargoWithRelations updatedPosition, EmployeePositionCargo existingPosition)
        {
            Actions.Add(new MoveDataBetweenPositions(existingPosition.PositionId,
                updatedPosition.PositionId, existingPosition.StartDate,
                existingPosition.EndDate,
                $@"Moving all data from entirely overlapped position {existingPosition.PositionId} to updated position {updatedPosition.PositionId} in the
                            date range  {OriginalPosition.EndDate.AddDays(1)} - {updatedPosition.EndDate}"));

            // Deleting is safe only because the full date range of the position was moved in the
            // action above.
            Actions.Add(new DeletePosition(existingPosition.PositionId,
                $"Deleting entirely overlapped position {existingPosition.PositionId}"));

            // Skips open-ended positions, where adding a day would pass DateTime.MaxValue.
            if (updatedPosition.SanitizedEndDate < DateTime.MaxValue)
            {
                var borderPosition = GetBorderingPosition(originalEmployee, updatedPosition.EndDate.AddDays(1),
                    updatedPosition.CorrelationId);
                // The deleted position may itself be the one found on the day after, and it must
                // not get an update.
                if (borderPosition != null && borderPosition.PositionId != existingPosition.PositionId)
                {
                    Actions.Add(new UpdateInResultOnPosition(borderPosition.PositionId));
                }
            }
        }

        /// <summary>
        /// Example: original 1–31 Mar, earlier position 1–28 Feb, start edited to 15 Feb. Data for
        /// 15–28 Feb moves over and the earlier position shrinks to 1–14 Feb. A start on or before
        /// 1 Feb engulfs it, so it is moved whole and deleted.
        /// </summary>
        private void AddActionsForGrowingPositionImpactingEarlierPosition(
            EmployeePositionCargoWithRelations updatedPosition, EmployeeCargo originalEmployee,
            EmployeePositionCargo existingPosition)
        {
            // Added in both branches, since the edited position's start moves in either case.
            Actions.Add(new UpdateInResultOnPosition(updatedPosition.PositionId,
                "Updated position start date is moved back in time. Deleting existing in results on day before original position start date."));
            if (updatedPosition.SanitizedStartDate <= existingPosition.SanitizedStartDate)
            {
                Actions.Add(new MoveDataBetweenPositions(existingPosition.PositionId,
                    updatedPosition.PositionId, existingPosition.StartDate,
                    existingPosition.EndDate,
                    $@"Moving all data from the entirely overlapped position {existingPosition.PositionId} in the
                                date range {updatedPosition.StartDate} - {existingPosition.EndDate} to the edited position {updatedPosition.PositionId}"));

                Actions.Add(new DeletePosition(existingPosition.PositionId,
                    $"Deleting entirely overlapped position {existingPosition.PositionId}"));

                var borderPosition = GetBorderingPosition(originalEmployee, updatedPosition.StartDate.AddDays(-1),
                    updatedPosition.CorrelationId);
                // Unlike the engulfing-at-end case, the in-result update is recorded on the edited
                // position, not on the bordering one.
                if (borderPosition != null && borderPosition.PositionId !=
                    existingPosition.PositionId)
                {
                    Actions.Add(new UpdateInResultOnPosition(updatedPosition.PositionId));
                }
            }
            else
            {
                Actions.Add(new MoveDataBetweenPositions(existingPosition.PositionId,
                    updatedPosition.PositionId, updatedPosition.StartDate,
                    existingPosition.EndDate,
                    $@"Moving data from the overlapped position {existingPosition.PositionId} in the
                            date range {updatedPosition.StartDate} - {existingPosition.EndDate} to the edited position {updatedPosition.PositionId}"));

                Actions.Add(new UpdateInResultOnPosition(updatedPosition.PositionId));

                Actions.Add(new ShrinkPosition(existingPosition.PositionId,
                    existingPosition.StartDate, updatedPosition.StartDate.AddDays(-1),
                    $"Shrinking overlapped position {existingPosition.PositionId} to new date range {existingPosition.StartDate} - {updatedPosition.StartDate.AddDays(-1)}"));
            }
        }

        /// <summary>
        /// Growth with no overlap: only in-result refreshes are needed, and which one depends on
        /// the end that grew.
        /// </summary>
        private void AddActionsForGrowingPosition(EmployeePositionCargoWithRelations updatedPosition,
            EmployeeCargo originalEmployee)
        {
            if (PositionDateChangeType == DateChangeType.GrowStart)
            {
                Actions.Add(new UpdateInResultOnPosition(updatedPosition.PositionId,
                    $@"Startdate moved to an earlier date. Removing old in results on day before original startdate"));

                if (GetBorderingPosition(originalEmployee, updatedPosition.StartDate.AddDays(-1),
                    updatedPosition.CorrelationId) != null)
                {
                    // Adds a second update for the same position; whether it survives the Distinct
                    // step depends on the actions' equality.
                    Actions.Add(new UpdateInResultOnPosition(updatedPosition.PositionId));
                }
            }
            else
            {
                // Growth at the end: a same-correlation position starting the day after the new
                // end now borders it, so its results are refreshed. An open end has no following day.
                var borderPosition = updatedPosition.SanitizedEndDate.Date == DateTime.MaxValue.Date
                    ? null
                    : GetBorderingPosition(originalEmployee, updatedPosition.EndDate.AddDays(1),
                        updatedPosition.CorrelationId);

                if (borderPosition != null)
                {
                    Actions.Add(new UpdateInResultOnPosition(borderPosition.PositionId));
                }
            }
        }

        /// <summary>
        /// Turns the chosen shrink option into actions for the days the position gives up. Case
        /// order matters: the guarded BorderPositionFollows case takes ShrinkEnd and the unguarded
        /// one below takes ShrinkStart. With None, or with RejectHistoricalChanges on future dates,
        /// no case matches and only the final ShrinkPosition is added.
        /// </summary>
        private void ProcessShrinkingPosition(EmployeePositionCargoWithRelations updatedPosition)
        {
            switch (_shrinkOptions)
            {
                // Example: original 1–31 Mar, end edited to 20 Mar, next position from 1 Apr. Data
                // for 21–31 Mar moves to it and it grows to start on 21 Mar.
                case PositionShrinkOptions.BorderPositionFollows when PositionDateChangeType == DateChangeType.ShrinkEnd:
                    if (BorderPositionEnd == null)
                    {
                        Fail(FailReasons.ShrinkPosEndBorderPosFollowsNoPosBordersEnd);
                        return;
                    }

                    Actions.Add(new MoveDataBetweenPositions(updatedPosition.PositionId, BorderPositionEnd.PositionId,
                        updatedPosition.EndDate.AddDays(1), OriginalPosition.EndDate,
                        $"Updated position end is shrinking, has a position next to it, and ShrinkOptions.BorderPositionFollows is set. Moving data from updated to existing position. "));
                    Actions.Add(new GrowPosition(BorderPositionEnd.PositionId, updatedPosition.EndDate.AddDays(1),
                        BorderPositionEnd.EndDate,
                        "Growing the existing position that comes directly after the shrunk updated position."));

                    Actions.Add(new UpdateInResultOnPosition(BorderPositionEnd.PositionId));
                    break;
                // Reached only for ShrinkStart. Example: original 1–31 Mar, start edited to 10
                // Mar. Data for 1–9 Mar moves to the previous position, which then ends on 9 Mar.
                case PositionShrinkOptions.BorderPositionFollows:
                    if (BorderPositionStart == null)
                    {
                        Fail(FailReasons.ShrinkPosStartBorderPosFollowsNoPosBordersStart);
                        return;
                    }

                    Actions.Add(new MoveDataBetweenPositions(updatedPosition.PositionId, BorderPositionStart.PositionId,
                        OriginalPosition.StartDate.Date, updatedPosition.StartDate.AddDays(-1),
                        "Updated position start is shrinking, has a position next to it, and ShrinkOptions.BorderPositionFollows is set. Moving data from updated to existing position."));
                    Actions.Add(new GrowPosition(BorderPositionStart.PositionId, BorderPositionStart.StartDate,
                        updatedPosition.StartDate.AddDays(-1),
                        "Growing the existing position that comes directly before the shrunk updated position."));

                    Actions.Add(new UpdateInResultOnPosition(updatedPosition.PositionId));
                    break;
                // Creates a position covering the freed days, from the original start to the day
                // before the new start, and moves that data into it.
                case PositionShrinkOptions.NewPosition when PositionDateChangeType == DateChangeType.ShrinkStart:
                    Actions.Add(new AddNewPosition(updatedPosition, OriginalPosition.StartDate,
                        updatedPosition.StartDate.AddDays(-1),
                        "Updated position shrunk at start, ShrinkOptions set to create new position - adding a new position to fill the space"));
                    Actions.Add(new MoveDataBetweenPositions(OriginalPosition.PositionId, -1,
                        OriginalPosition.StartDate, updatedPosition.StartDate.AddDays(-1),
                        "Moving data to new position created due to shrink."));

                    if (BorderPositionStart != null)
                        Actions.Add(new UpdateInResultOnPosition(-1));

                    Actions.Add(new UpdateInResultOnPosition(updatedPosition.PositionId));
                    break;
                // Same as the start case for the freed tail, from the day after the new end to the
                // original end. The in-result update for id -1 is added whether or not a neighbour
                // follows.
                case PositionShrinkOptions.NewPosition when PositionDateChangeType == DateChangeType.ShrinkEnd:
                    Actions.Add(new AddNewPosition(updatedPosition, updatedPosition.EndDate.AddDays(1),
                        OriginalPosition.EndDate, "Updated position shrunk at end, ShrinkOptions set to create new position - adding a new position to fill the space"));
                    Actions.Add(new MoveDataBetweenPositions(OriginalPosition.PositionId, -1,
                        updatedPosition.EndDate.AddDays(1), OriginalPosition.EndDate, "Moving data to new position created due to shrink."));

                    Actions.Add(new UpdateInResultOnPosition(-1));
                    break;
                // Removes the data from the original start to the day before the new start; the
                // last two arguments pass the original full range.
                case PositionShrinkOptions.Delete when PositionDateChangeType == DateChangeType.ShrinkStart:
                    Actions.Add(new DeleteDataFromPosition(updatedPosition.PositionId,
                        OriginalPosition.StartDate, updatedPosition.StartDate.AddDays(-1), OriginalPosition.StartDate,
                        OriginalPosition.SanitizedEndDate, "Updated position shrunk at end, Shrinkoptions set to delete. Deleting data before new position start."));

                    Actions.Add(new UpdateInResultOnPosition(updatedPosition.PositionId,
                        "Deleting In results on day before original start date of position. Since there will be a gap, no new results will be added."));

                    break;
                // Removes the data after the new end up to the original end; a following neighbour
                // now has a gap before it and its in-results are refreshed.
                case PositionShrinkOptions.Delete when PositionDateChangeType == DateChangeType.ShrinkEnd:
                    Actions.Add(new DeleteDataFromPosition(updatedPosition.PositionId,
                        updatedPosition.EndDate.AddDays(1), OriginalPosition.SanitizedEndDate,
                        OriginalPosition.StartDate, OriginalPosition.SanitizedEndDate, "Updated position shrunk at end, ShrinkOptions set to delete. Deleting data beyond new position end."));

                    if (BorderPositionEnd != null)
                        Actions.Add(new UpdateInResultOnPosition(BorderPositionEnd.PositionId,
                            "Deleting in result data on the bordering next position since we are deleting data and creating a gap to it."));

                    break;
                // Example: with today 15 Mar, moving the start of a position that began 1 Mar
                // fails, while one starting 1 Apr falls through to a plain shrink.
                case PositionShrinkOptions.RejectHistoricalChanges
                    when PositionDateChangeType == DateChangeType.ShrinkStart && OriginalPosition.StartDate <= _today:
                    Fail(FailReasons.RejectHistoricalChangesAndChangesHistoricalPositionDate);
                    return;
                // Fails if either the old or the new end is today or earlier.
                case PositionShrinkOptions.RejectHistoricalChanges
                when PositionDateChangeType == DateChangeType.ShrinkEnd &&
                     (OriginalPosition.EndDate <= _today || updatedPosition.EndDate <= _today):
                    Fail(FailReasons.RejectHistoricalChangesAndChangesHistoricalPositionDate);
                    return;
            }
            // Reached by every case that did not return, including None and the future-dated
            // RejectHistoricalChanges cases.
            Actions.Add(new ShrinkPosition(updatedPosition.PositionId, updatedPosition.StartDate,
                updatedPosition.EndDate, "The updated position is shrinking."));
        }

        /// <summary>
        /// Example: employee 1 Jan–30 Jun and a position range 15 Dec–31 Jul add both
        /// GrowEmployeeStart and GrowEmployeeEnd. Only growth is planned; a range inside the
        /// employment dates leaves both changes at their defaults.
        /// </summary>
        private void SetEmploymentChanges(EmployeeCargo originalEmployee, DateTime newOrUpdatedPositionStartDate,
            DateTime newOrUpdatedPositionEndDate)
        {
            if (newOrUpdatedPositionStartDate < originalEmployee.SanitizedStartDate)
            {
                EmployementStartChange = DateChange.Earlier;
                Actions.Add(new GrowEmployeeStart(originalEmployee.EmployeeId, newOrUpdatedPositionStartDate,
                    $"Position changes require Employee startdate to move back from {originalEmployee.StartDate} to {newOrUpdatedPositionStartDate}"));
            }

            if (newOrUpdatedPositionEndDate > originalEmployee.SanitizedEndDate)
            {
                EmploymentEndChange = DateChange.Later;
                Actions.Add(new GrowEmployeeEnd(originalEmployee.EmployeeId, newOrUpdatedPositionEndDate,
                    $"Position changes require Employee enddate to move forward from {originalEmployee.EndDate} to {newOrUpdatedPositionEndDate}"));
            }
        }

        /// <summary>
        /// Returns same-correlation positions whose range overlaps startDate–endDate, ends
        /// included. Example: a range 1–31 Mar touches positions ending on 1 Mar or starting on 31
        /// Mar. An empty correlation id or no shared id gives an empty list. The query is lazy, so
        /// callers materialize it.
        /// </summary>
        private IEnumerable<EmployeePositionCargo> ListAffectedPositions(EmployeeCargo originalEmployee,
            DateTime startDate, DateTime endDate, EmployeePositionCargo originalPosition = null)
        {
            if (!OriginalEmployee.AllPositions.Exists(x =>
                x.CorrelationId == NewOrUpdatedPosition.CorrelationId) ||
                string.IsNullOrEmpty(NewOrUpdatedPosition.CorrelationId))
                return new List<EmployeePositionCargo>();

            var affectedPositions = originalEmployee.AllPositions.Where(x =>
                x.SanitizedStartDate <= endDate &&
                x.SanitizedEndDate >= startDate &&
                x.CorrelationId == NewOrUpdatedPosition.CorrelationId).Select(x => x);

            // Used by edits so the position being changed never counts as overlapping itself.
            if (originalPosition != null)
                affectedPositions = affectedPositions.Where(x => x.PositionId != originalPosition.PositionId);

            return affectedPositions;
        }

        /// <summary>
        /// Sets failure reason string and failure property to true.
        /// </summary>
        private void Fail(FailReasons reason, params object[] translationParameters)
        {
            // Set first, so even the unknown-reason throw below leaves the instance marked
            // illegal.
            IsLegalChange = false;

            switch (reason)
            {
                // Expects the count and the joined id list as parameters, as every caller passes
                // them; index 1 is the id list.
                case FailReasons.MultipleAffectedPositions:
                    Log.Add("Affected positions: " + translationParameters[1]);
                    FailReason = string.Format(WinTid.WinTid_Employee_Position_Validation_Error_Multiple_Positions_Affected,
                        translationParameters);
                    break;
                // Expects the position id at index 0, which is only logged; the message takes no
                // parameters.
                case FailReasons.InBetweenPosition:
                    Log.Add("Affected position: " + translationParameters[0]);
                    FailReason =
                        string.Format(WinTid.WinTid_Employee_Position_Validation_Error_In_Between_Position);
                    break;
                case FailReasons.ChangePositionStartAndEndSameTime:
                    FailReason = WinTid.WinTid_Employee_Position_Validation_Error_Change_Position_Start_And_End_Same_Time;
                    break;
                case FailReasons.PositionEndDateBeforeStart:
                    FailReason = WinTid.WinTid_Employee_Position_Validation_Error_Position_End_Date_Before_Start;
                    break;
                case FailReasons.PositionStartDateAfterEnd:
                    FailReason = WinTid.WinTid_Employee_Position_Validation_Error_Position_Start_Date_After_End;
                    break;
                // Unlike the other reasons this one is an inline English string, not a WinTid
                // resource.
                case FailReasons.ShrinkPosEndBorderPosFollowsNoPosBordersEnd:
                    FailReason =
                        "Attempting to shrink the end of the position, with option border position follows, but no position borders the end of the original position, so we have no position to follow";
                    break;
                case FailReasons.ShrinkPosStartBorderPosFollowsNoPosBordersStart:
                    FailReason = WinTid.WinTid_Employee_Position_Validation_Error_Shrink_Pos_Start_Border_Pos_Follows_No_Pos_Borders_Start;
                    break;
                case FailReasons.UserDoesNotHaveAccessToAffectedPosition:
                    FailReason = WinTid.WinTid_Employee_Position_Validation_Error_Change_Will_Affect_Position_User_Does_Not_Have_Access_To;
                    break;
                case FailReasons.RejectHistoricalChangesAndChangesHistoricalPositionDate:
                    FailReason = WinTid.Wintid_Employee_Position_Validation_Error_RejectHistoricalChanges_AndShrinksHistoricalDates;
                    break;
                case FailReasons.RejectHistoricalChangesAndAffectsOtherPositions:
                    FailReason = WinTid.Wintid_Employee_Position_Validation_Error_RejectHistoricalChanges_AndAffectsOtherPositions;
                    break;
                // Every FailReasons value passed by this class has a case; any other value throws.
                default:
                    throw new ArgumentOutOfRangeException(nameof(reason), reason, @"Unknown type of fail reason");
            }

            // Logged last, so the failure entry follows the decision entries that led to it.
            Log.Add($"FAILURE: {FailReason}");
        }
    }
}
