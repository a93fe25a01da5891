/*
 * Defines small change actions, each describing one operation on positions, their data or an
 * employee's date range: moving, deleting, shrinking, growing, adding, unapproving and updating.
 * Every action carries a Reason text and a Priority. Several constructors override the default
 * priority of 99 with lower values. Each action type except SplitAbsencesInGap overrides Equals
 * and GetHashCode on its identifying fields, so duplicate actions compare equal and hash alike in
 * sets or dictionaries. After the actions are built, SetNewPositionIdForActions can push one
 * position id into a whole list. Five action types replace only an id of -1, MarkPositionDeleted
 * throws, and the rest ignore the call.
 */
using System;
using Itenso.TimePeriod;

namespace Calmeria.Cargo.Ansatt
{
    /// <summary>
    /// Change action for class PositionChange - see that class for further information. Used when determining what changes should be
    /// done to effects of position or holiday-registration 'split/move/delete'.
    /// </summary>
    [Serializable]
    public abstract class PositionChangeAction
    {
        /// <summary>
        /// Constructors default this to an empty string, but SplitAbsencesInGap never assigns it,
        /// so for that type it stays null.
        /// </summary>
        public string Reason { get; set; }
        /// <summary>
        /// Kept at 99 by DeleteDataFromPosition, UnapproveData, UpdateInResultOnPosition,
        /// MarkPositionDeleted, TryMoveData and TryDeleteImmovableData, whose constructors leave it
        /// alone. The other constructors set 10, 20, 30, 40, 50, 80 or 90.
        /// </summary>
        public int Priority { get; set; } = 99;
        /// <summary>
        /// Reached for a whole list through SetNewPositionIdForActions, and each subclass decides
        /// whether the id applies. Those that use it overwrite only a current value of -1, so an id
        /// already set is never replaced.
        /// </summary>
        public abstract void SetNewPositionId(long newPositionId);
    }
    
    /// <summary>
    /// Use this action to move effects given a period on a position to another position
    /// Used when determining information because of position changes.
    /// </summary>
    [Serializable]
    public sealed class MoveDataBetweenPositions : PositionChangeAction
    {
        public long SourcePositionId { get; }
        public long DestinationPositionId { get; private set; }
        private readonly DateTime _from;
        private readonly DateTime _to;

        /// <summary>
        /// Priority 50 ranks this move below SplitAbsencesInGap's 90 and DeletePosition's 80, and
        /// above the grow, shrink and add actions.
        /// </summary>
        public MoveDataBetweenPositions(long sourcePositionId, long destinationPositionId, DateTime from, DateTime to, string reason = "")
        {
            SourcePositionId = sourcePositionId;
            DestinationPositionId = destinationPositionId;
            _from = from;
            _to = to;
            Reason = reason;
            Priority = 50;
        }

        public override bool Equals(object obj)
        {
            var ds = obj as MoveDataBetweenPositions;
            if (ds == null)
                return false;
            return Equals(ds);
        }

        /// <summary>
        /// DestinationPositionId is not compared. Two moves of the same window from the same source
        /// to different destinations therefore count as equal.
        /// </summary>
        bool Equals(MoveDataBetweenPositions other)
        {
            return SourcePositionId == other.SourcePositionId && _from.Equals(other._from) && _to.Equals(other._to);
        }

        public override int GetHashCode()
        {
            // Hashes the same three fields as Equals, multiplying by 397 before each XOR so that
            // field order changes the result. Leaving out the destination keeps the hash
            // consistent with Equals.
            return ((SourcePositionId.GetHashCode() * 397) ^ _from.GetHashCode()) * 397 ^ _to.GetHashCode();
        }

        public override void SetNewPositionId(long newPositionId)
        {
            // Only the destination can change, while the source stays fixed. For example, a move
            // built with destination -1 becomes 42 after SetNewPositionId(42), but a move to 7
            // stays at 7.
            if (DestinationPositionId == -1)
                DestinationPositionId = newPositionId;
        }

        public override string ToString()
        {
            return string.Format("MoveDataBetweenPositions: From {0} To: {1} Date From: {2}, To: {3}", SourcePositionId, DestinationPositionId, _from, _to);
        }
    }

    /// <summary>
    /// Removes a whole position. Its priority of 80 is exceeded only by SplitAbsencesInGap's 90 and
    /// the default 99.
    /// </summary>
    [Serializable]
    public sealed class DeletePosition : PositionChangeAction
    {
        public long PositionId { get; private set; }

        public DeletePosition(long positionId, string reason = "")
        {
            PositionId = positionId;
            Reason = reason;
            Priority = 80;
        }

        public override bool Equals(object obj)
        {
            var other = obj as DeletePosition;
            if(other == null)
                return false;
            return Equals(other);
        }

        bool Equals(DeletePosition other)
        {
            // The identity is the position id alone. Two deletions of the same position with
            // different reasons are equal and share a hash.
            return PositionId == other.PositionId;
        }

        public override int GetHashCode()
        {
            return PositionId.GetHashCode();
        }

        public override void SetNewPositionId(long newPositionId)
        {
            // PositionId feeds GetHashCode, so changing it from -1 alters the hash of an action
            // already stored in a hashed collection.
            if (PositionId == -1)
                PositionId = newPositionId;
        }

        public override string ToString()
        {
            return string.Format("DeletePosition positionId: {0}", PositionId);
        }
    }

    /// <summary>
    /// Narrows a position to NewStart..NewEnd with priority 20, ranking it only above the employee
    /// grow actions at 10.
    /// </summary>
    [Serializable]
    public sealed class ShrinkPosition : PositionChangeAction
    {
        public long PositionId { get; private set; }
        public DateTime NewStart { get; }
        public DateTime NewEnd { get; }

        public ShrinkPosition(long positionId, DateTime newStart, DateTime newEnd, string reason = "")
        {
            PositionId = positionId;
            NewStart = newStart;
            NewEnd = newEnd;
            Reason = reason;
            Priority = 20;
        }

        public override bool Equals(object obj)
        {
            var other = obj as ShrinkPosition;
            if (other == null)
                return false;
            return Equals(other);
        }

        bool Equals(ShrinkPosition other)
        {
            // An action equals another only when the id and both new dates all match. The same
            // position shrunk to a different window is a separate action.
            return PositionId == other.PositionId && NewStart.Equals(other.NewStart) && NewEnd.Equals(other.NewEnd);
        }

        public override int GetHashCode()
        {
            return ((PositionId.GetHashCode() * 397) ^ NewStart.GetHashCode()) * 397 ^ NewEnd.GetHashCode();
        }

        public override void SetNewPositionId(long newPositionId)
        {
            if (PositionId == -1)
                PositionId = newPositionId;
        }

        public override string ToString()
        {
            return string.Format("ShrinkPosition {0}, newStart: {1}, newEnd: {2}", PositionId, NewStart, NewEnd);
        }
    }

    /// <summary>
    /// Widens a position to NewStart..NewEnd with priority 30, between ShrinkPosition's 20 and
    /// AddNewPosition's 40.
    /// </summary>
    [Serializable]
    public sealed class GrowPosition : PositionChangeAction
    {
        public long PositionId { get; private set; }
        public DateTime NewStart { get; }
        public DateTime NewEnd { get; }

        public GrowPosition(long positionId, DateTime newStart,DateTime newEnd, string reason = "")
        {
            PositionId = positionId;
            NewStart = newStart;
            NewEnd = newEnd;
            Reason = reason;
            Priority = 30;
        }

        public override bool Equals(object obj)
        {
            var other = obj as GrowPosition;
            if (other == null)
                return false;
            return Equals(other);
        }
        public override int GetHashCode()
        {
            // The dates come first and the id last here, unlike the other hashes. Equal actions
            // still hash alike because the same three fields are combined.
            return ((NewStart.GetHashCode() * 397) ^ NewEnd.GetHashCode()) * 397 ^ PositionId.GetHashCode();
        }

        bool Equals(GrowPosition other)
        {
            return PositionId == other.PositionId && NewStart.Equals(other.NewStart) && NewEnd.Equals(other.NewEnd);
        }

        public override void SetNewPositionId(long newPositionId)
        {
            if (PositionId == -1)
                PositionId = newPositionId;
        }

        public override string ToString()
        {
            return string.Format("GrowPosition PositionId: {0}, NewStart: {1}, NewEnd: {2}", PositionId, NewStart, NewEnd);
        }
    }

    /// <summary>
    /// Creates a position from a template between StartDate and EndDate with priority 40.
    /// TemplatePosition must not be null, because equality, hashing and ToString all read its
    /// PositionId.
    /// </summary>
    [Serializable]
    public sealed class AddNewPosition : PositionChangeAction
    {
        public EmployeePositionCargoWithRelations TemplatePosition { get; }
        public DateTime StartDate { get; }
        public DateTime EndDate { get; }

        public AddNewPosition(EmployeePositionCargoWithRelations templatePosition, DateTime startDate, DateTime endDate, string reason = "")
        {
            TemplatePosition = templatePosition;
            StartDate = startDate;
            EndDate = endDate;
            Reason = reason;
            Priority = 40;
        }

        public override bool Equals(object obj)
        {
            var other = obj as AddNewPosition;
            if (other == null)
                return false;
            return Equals(other);
        }

        bool Equals(AddNewPosition other)
        {
            // Only the template's PositionId is compared, not the template object. Two different
            // template instances with the same id and dates produce equal actions.
            return TemplatePosition.PositionId == other.TemplatePosition.PositionId && StartDate.Equals(other.StartDate) && EndDate.Equals(other.EndDate);
        }

        public override int GetHashCode()
        {
            return ((TemplatePosition.PositionId.GetHashCode() * 397) ^ StartDate.GetHashCode()) * 397 ^ EndDate.GetHashCode();
        }

        public override void SetNewPositionId(long newPositionId)
        {
            // AddNewPosition ignored
        }

        public override string ToString()
        {
            return string.Format("AddNewPosition templatepositionId: {0}, Start: {1}, End: {2}", TemplatePosition.PositionId, StartDate, EndDate);
        }
    }

    /// <summary>
    /// Removes data in Start..End from a position and records that position's original date range.
    /// It keeps priority 99, and its PositionId is fixed at construction because SetNewPositionId
    /// does nothing here.
    /// </summary>
    [Serializable]
    public sealed class DeleteDataFromPosition : PositionChangeAction
    {
        public long PositionId { get; }
        public DateTime Start { get; }
        public DateTime End { get; }
        public DateTime OriginalPositionStartDate { get; }
        public DateTime OriginalPositionEndDate { get; }

        public DeleteDataFromPosition(long positionId, DateTime start, DateTime end, DateTime originalPositionStartDate, DateTime originalPositionEndDate, string reason = "")
        {
            PositionId = positionId;
            Start = start;
            End = end;
            Reason = reason;
            OriginalPositionStartDate = originalPositionStartDate;
            OriginalPositionEndDate = originalPositionEndDate;
        }
        public override bool Equals(object obj)
        {
            var other = obj as DeleteDataFromPosition;
            if (other == null)
                return false;
            return Equals(other);
        }
        bool Equals(DeleteDataFromPosition other)
        {
            // The original position dates are also compared. Deleting the same window therefore
            // gives distinct actions when recorded against different original ranges, even though
            // ToString shows only the id and the window.
            return PositionId == other.PositionId && Start.Equals(other.Start) && End.Equals(other.End) && OriginalPositionStartDate.Equals(other.OriginalPositionStartDate) && OriginalPositionEndDate.Equals(other.OriginalPositionEndDate);
        }
        public override int GetHashCode()
        {
            return ((((PositionId.GetHashCode() * 397) ^ Start.GetHashCode()) * 397 ^ End.GetHashCode()) * 397 ^ OriginalPositionStartDate.GetHashCode()) * 397 ^ OriginalPositionEndDate.GetHashCode();
        }
        public override void SetNewPositionId(long newPositionId)
        {
        }
        public override string ToString()
        {
            return string.Format("DeleteDataFromPosition positionId: {0}, From: {1} To: {2}", PositionId, Start, End);
        }
    }

    /// <summary>
    /// Moves an employee's start date earlier or later to NewStart. It is keyed by an int
    /// EmployeeId rather than a position and shares the lowest priority, 10, with GrowEmployeeEnd.
    /// </summary>
    [Serializable]
    public sealed class GrowEmployeeStart : PositionChangeAction
    {
        public int EmployeeId { get; }
        public DateTime NewStart { get; }

        public GrowEmployeeStart(int employeeId, DateTime newStart, string reason = "")
        {
            EmployeeId = employeeId;
            NewStart = newStart;
            Reason = reason;
            Priority = 10;
        }
        public override bool Equals(object obj)
        {
            var other = obj as GrowEmployeeStart;
            if (other == null)
                return false;
            return Equals(other);
        }
        bool Equals(GrowEmployeeStart other)
        {
            return EmployeeId == other.EmployeeId && NewStart.Equals(other.NewStart);
        }
        public override int GetHashCode()
        {
            // EmployeeId is an int, so it is multiplied directly without calling GetHashCode
            // first.
            return (EmployeeId * 397) ^ NewStart.GetHashCode();
        }
        public override void SetNewPositionId(long newPositionId)
        {
            // PositionChange ignored
        }
        public override string ToString()
        {
            return string.Format("GrowEmployeeStart Employee: {0}, New start date: {1}", EmployeeId, NewStart);
        }
    }

    /// <summary>
    /// The end-date counterpart of GrowEmployeeStart, with the same employee keying and priority
    /// 10.
    /// </summary>
    [Serializable]
    public sealed class GrowEmployeeEnd : PositionChangeAction
    {
        public int EmployeeId { get; }
        public DateTime NewEnd { get; }

        public GrowEmployeeEnd(int employeeId, DateTime newEnd, string reason = "")
        {
            EmployeeId = employeeId;
            NewEnd = newEnd;
            Reason = reason;
            Priority = 10;
        }
        public override bool Equals(object obj)
        {
            var other = obj as GrowEmployeeEnd;
            if (other == null)
                return false;
            return Equals(other);
        }
        bool Equals(GrowEmployeeEnd other)
        {
            return EmployeeId == other.EmployeeId && NewEnd.Equals(other.NewEnd);
        }
        public override int GetHashCode()
        {
            return (EmployeeId * 397) ^ NewEnd.GetHashCode();
        }
        public override void SetNewPositionId(long newPositionId)
        {
            // PositionChange ignored
        }
        public override string ToString()
        {
            return string.Format("GrowEmployeeEnd Employee: {0}, New end date: {1}", EmployeeId, NewEnd);
        }
    }

    /// <summary>
    /// Position and window live in private fields with no getters, so outside this class they are
    /// visible only through ToString and equality. Priority stays at 99.
    /// </summary>
    [Serializable]
    public sealed class UnapproveData : PositionChangeAction
    {
        private readonly long _positionId;
        private readonly DateTime _from;
        private readonly DateTime _to;

        public UnapproveData(long positionId, DateTime from, DateTime to, string reason = "")
        {
            _positionId = positionId;
            _from = from;
            _to = to;
            Reason = reason;
        }

        public override bool Equals(object obj)
        {
            var other = obj as UnapproveData;
            if (other == null)
                return false;
            return Equals(other);
        }

        bool Equals(UnapproveData other)
        {
            // All three fields must match, so the same position with an overlapping but different
            // window gives a separate action.
            return _positionId == other._positionId && _from.Equals(other._from) && _to.Equals(other._to);
        }

        public override int GetHashCode()
        {
            return ((_positionId.GetHashCode() * 397) ^ _from.GetHashCode()) * 397 ^ _to.GetHashCode();
        }

        public override void SetNewPositionId(long newPositionId)
        {
        }

        public override string ToString()
        {
            return string.Format("Unapprove data: on position {0} Between: {1} and {2}", _positionId, _from, _to);
        }
    }

    /// <summary>
    /// Requests an update for one position. It keeps priority 99, and its PositionId accepts a new
    /// id only while it is -1.
    /// </summary>
    [Serializable]
    public sealed class UpdateInResultOnPosition : PositionChangeAction
    {
        public long PositionId { get; private set; }

        /// <summary>
        /// ForceUpdate takes no part in Equals or GetHashCode. Two actions that differ only in this
        /// flag are equal, so a set keeps whichever one was added first.
        /// </summary>
        public bool ForceUpdate { get; set; }

        public UpdateInResultOnPosition(long positionId, string reason = "")
        {
            PositionId = positionId;
            Reason = reason;
        }

        public override void SetNewPositionId(long newPositionId)
        {
            if (PositionId == -1)
                PositionId = newPositionId;
        }

        public override string ToString()
        {
            return string.Format("Update In Result on position {0}", PositionId);
        }

        public override bool Equals(object obj)
        {
            var other = obj as UpdateInResultOnPosition;
            if (other == null)
                return false;
            return Equals(other);
        }

        bool Equals(UpdateInResultOnPosition other)
        {
            return PositionId == other.PositionId;
        }

        public override int GetHashCode()
        {
            return PositionId.GetHashCode();
        }
    }

    /// <summary>
    /// Identifies the position by the employee's external id and an external position id string
    /// instead of an internal PositionId. This is why it cannot take a new position id.
    /// </summary>
    [Serializable]
    public sealed class MarkPositionDeleted : PositionChangeAction
    {
        public string ExternalPositionId { get; }
        public long ExternalEmployeeId { get; }

        public MarkPositionDeleted(long externalEmployeeId, string externalPositionId, string reason = "")
        {
            ExternalEmployeeId = externalEmployeeId;
            ExternalPositionId = externalPositionId;
            Reason = reason;
        }

        public override bool Equals(object obj)
        {
            var other = obj as MarkPositionDeleted;
            if (other == null)
                return false;
            return Equals(other);
        }

        bool Equals(MarkPositionDeleted other)
        {
            // The == operator on strings compares values. GetHashCode, however, requires
            // ExternalPositionId to be non-null.
            return ExternalPositionId == other.ExternalPositionId && ExternalEmployeeId == other.ExternalEmployeeId;
        }

        public override int GetHashCode()
        {
            // ReSharper disable once NonReadonlyMemberInGetHashCode
            return (ExternalEmployeeId.GetHashCode() * 397) ^ ExternalPositionId.GetHashCode();
        }

        public override void SetNewPositionId(long newPositionId)
        {
            // Calling this throws. Any list containing this action makes
            // SetNewPositionIdForActions fail when the loop reaches it.
            throw new NotImplementedException("This action doesn't use PositionId, only ExternalPositionId - so this makes no sense. Note: might need to change this to do nothing.");
        }

        public override string ToString()
        {
            return "MarkPositionDeleted ExternalPositionID: " + ExternalPositionId;
        }
    }

    /// <summary>
    /// Moves data in Interval to ToExternalPositionId, optionally naming a source position, all
    /// addressed by external ids. Priority stays at 99.
    /// </summary>
    [Serializable]
    public sealed class TryMoveData : PositionChangeAction
    {
        public long ExternalEmployeeId { get; }
        public string FromExternalPositionId { get; }
        public string ToExternalPositionId { get; }
        public TimeRange Interval { get; }

        /// <summary>
        /// This overload leaves FromExternalPositionId null when no source is given. Equality
        /// treats two null sources as matching, and hashing uses 0 for a null source.
        /// </summary>
        public TryMoveData(long externalEmployeeId, string toExternalPositionId, TimeRange interval, string reason = "")
        {
            ExternalEmployeeId = externalEmployeeId;
            FromExternalPositionId = null;
            ToExternalPositionId = toExternalPositionId;
            Interval = interval;
            Reason = reason;
        }

        public TryMoveData(long externalEmployeeId, string fromExternalPositionId, string toExternalPositionId, TimeRange interval, string reason = "")
        {
            ExternalEmployeeId = externalEmployeeId;
            FromExternalPositionId = fromExternalPositionId;
            ToExternalPositionId = toExternalPositionId;
            Interval = interval;
            Reason = reason;
        }

        public override bool Equals(object obj)
        {
            var other = obj as TryMoveData;
            if (other == null)
                return false;
            return Equals(other);
        }

        public override int GetHashCode()
        {
            // ReSharper disable once NonReadonlyMemberInGetHashCode
            return (((ExternalEmployeeId.GetHashCode() * 397) ^ (FromExternalPositionId?.GetHashCode() ?? 0)) * 397 ^ ToExternalPositionId.GetHashCode()) * 397 ^ Interval.GetHashCode();
        }

        bool Equals(TryMoveData other)
        {
            // The source is compared with string ==, which accepts null on both sides. The target
            // is compared with Equals, so ToExternalPositionId must be non-null, as hashing also
            // requires. Interval comparison is delegated to TimeRange.Equals.
            return ExternalEmployeeId == other.ExternalEmployeeId && FromExternalPositionId == other.FromExternalPositionId && ToExternalPositionId.Equals(other.ToExternalPositionId) && Interval.Equals(other.Interval);
        }

        public override void SetNewPositionId(long newPositionId)
        {
        }

        public override string ToString()
        {
            return string.Format("MoveData From position: {0} to position: {1}, between {2} and {3}", FromExternalPositionId, ToExternalPositionId, Interval.Start, Interval.End);
        }
    }

    /// <summary>
    /// Removes data in Interval from an externally identified position. It mirrors TryMoveData
    /// without a target and keeps priority 99.
    /// </summary>
    [Serializable]
    public sealed class TryDeleteImmovableData : PositionChangeAction
    {
        public long ExternalEmployeeId { get; }
        public string FromExternalPositionId { get; }
        public TimeRange Interval { get; }

        public TryDeleteImmovableData(long externalEmployeeId, string fromExternalPositionId, TimeRange interval, string reason = "")
        {
            ExternalEmployeeId = externalEmployeeId;
            FromExternalPositionId = fromExternalPositionId;
            Interval = interval;
            Reason = reason;
        }

        public override bool Equals(object obj)
        {
            var other = obj as TryDeleteImmovableData;
            if (other == null)
                return false;
            return Equals(other);
        }

        public override int GetHashCode()
        {
            // ReSharper disable NonReadonlyMemberInGetHashCode
            return ((ExternalEmployeeId.GetHashCode() * 397) ^ FromExternalPositionId.GetHashCode()) * 397 ^ Interval.GetHashCode();
            // ReSharper restore NonReadonlyMemberInGetHashCode
        }

        bool Equals(TryDeleteImmovableData other)
        {
            return ExternalEmployeeId == other.ExternalEmployeeId && FromExternalPositionId == other.FromExternalPositionId && Interval.Equals(other.Interval);
        }

        public override void SetNewPositionId(long newPositionId)
        {
        }

        public override string ToString()
        {
            return string.Format("TryDeleteImmovableData From position: {0}, between {1} and {2}", FromExternalPositionId, Interval.Start, Interval.End);
        }
    }

    /// <summary>
    /// Unlike the other actions, this one is not marked serializable and does not override Equals
    /// or GetHashCode. Two instances with identical fields are therefore distinct in sets and in
    /// comparisons.
    /// </summary>
    public sealed class SplitAbsencesInGap : PositionChangeAction
    {
        /// <summary>
        /// Priority 90 is higher than MoveDataBetweenPositions' 50 and DeletePosition's 80.
        /// </summary>
        public SplitAbsencesInGap(long positionId, PositionLocation location, DateTime positionBoundary)
        {
            PositionId = positionId;
            Location = location;
            PositionBoundary = positionBoundary;
            Priority = 90; // Must be after MovingData:s
        }

        public long PositionId { get; set; }
        public PositionLocation Location { get; set; }
        public DateTime PositionBoundary { get; set; }

        public override void SetNewPositionId(long newPositionId)
        {
        }

        public override string ToString()
        {
            // Location is printed in its own slot and then mapped to "ends" for
            // PositionLocation.PositionEnd or "starts" for any other value.
            return string.Format("Split absences on PositionId: {0} due to a gap created at {1}, Position {2} on {3}", PositionId, Location, (Location == PositionLocation.PositionEnd) ? "ends" : "starts", PositionBoundary);
        }
    }

    /// <summary>
    /// Holds the bulk operation that spreads one position id across every action in a list.
    /// </summary>
    public static class ActionListExtensions
    {
        /// <summary>
        /// Applies the id to the actions in list order. An empty list changes nothing, and a null
        /// list throws at the foreach. If one action throws, as MarkPositionDeleted does, the loop
        /// stops with the earlier actions already updated. Several actions hash on PositionId, so
        /// call this before storing the actions in hashed collections.
        /// </summary>
        public static void SetNewPositionIdForActions(this System.Collections.Generic.List<PositionChangeAction> actions, long newPositionId)
        {
            foreach (var action in actions)
                action.SetNewPositionId(newPositionId);
        }
    }
}
