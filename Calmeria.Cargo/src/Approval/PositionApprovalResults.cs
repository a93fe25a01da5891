/*
 * Holds the outcome of an approval run per position: PositionApprovalResults keeps one
 * PositionDayApprovalResult per day, plus an optional exception for a failure of the whole
 * position. A day result counts as failed exactly when it carries an exception. Its Message shows
 * that exception's text first and otherwise a localized text picked by the day status. Day results
 * can only be made through four factory methods, each of which fixes a combination of day status,
 * approval level, unchanged flag and exception.
 */
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Approval
{
    [Serializable]
    public class PositionApprovalResults
    {
        public PositionApprovalResults()
        {
            // Results starts as an empty list, but the public setter can still replace it with
            // null, which is why HasFailingResults checks for null.
            Results = new List<PositionDayApprovalResult>();
        }

        public long PositionId { get; set; }
        public long? CostCenterId { get; set; }
        public List<PositionDayApprovalResult> Results { get; set; }
        /// <summary>
        /// Whole-position failure is separate from day failures: this ignores Results, and
        /// HasFailingResults ignores Exception.
        /// </summary>
        public bool FailedCompletely => Exception != null;
        public bool HasFailingResults
        {
            get
            {
                if (Results != null)
                {
                    return Results.Exists(x => x.Failed);
                }
                return false;
            }
        }

        public Exception Exception { get; set; }
        public string GeneralFailureMsg => Exception?.Message;
    }

    [Serializable]
    public class PositionDayApprovalResult
    {
        public static PositionDayApprovalResult ForDate(DateTime date, DayApprovalStatus dayApprovalStatus, ApprovalStatusEnum approvalStatus)
        {
            // ForDate is the only factory that leaves DayNotChanged false; it attaches no
            // exception.
            return new PositionDayApprovalResult(date, dayApprovalStatus, approvalStatus, false, null);
        }

        public static PositionDayApprovalResult ForDayMissingData(DateTime date, Exception ex)
        {
            // Missing data forces NotApproved and Unhandled, whatever the current level was, and
            // the exception makes Failed true.
            return new PositionDayApprovalResult(date, DayApprovalStatus.Unhandled, ApprovalStatusEnum.NotApproved, true, ex);
        }

        public static PositionDayApprovalResult ForException(DateTime date, ApprovalStatusEnum currentApprovalLevel, Exception ex)
        {
            // Unlike ForDayMissingData, this keeps the caller's current approval level.
            return new PositionDayApprovalResult(date, DayApprovalStatus.Unhandled, currentApprovalLevel, true, ex);
        }

        public static PositionDayApprovalResult ForUnchangedDay(DateTime date, DayApprovalStatus currentDayApprovalStatus, ApprovalStatusEnum currentApprovalStatus)
        {
            // Marks the day as unchanged with no exception, so Failed stays false. The two
            // exception factories also set DayNotChanged to true.
            return new PositionDayApprovalResult(date, currentDayApprovalStatus, currentApprovalStatus, true, null);
        }

        private PositionDayApprovalResult(DateTime date, DayApprovalStatus dayApprovalStatus, ApprovalStatusEnum approvalStatus, bool dayHasntChanged, Exception ex)
        {
            Date = date;
            DayApprovalStatus = dayApprovalStatus;
            Exception = ex;
            DayNotChanged = dayHasntChanged;
            ApprovalStatus = approvalStatus;
        }

        public ApprovalStatusEnum ApprovalStatus { get; set; }
        public DateTime Date { get; set; }
        public DayApprovalStatus DayApprovalStatus { get; set; }
        public string ErrorMsg => Exception?.Message;
        public Exception Exception { get; set; }
        public bool Failed => Exception != null;
        public bool DayNotChanged { get; set; }
        public string Message
        {
            get
            {
                // An exception message always wins over the status text.
                if (Failed)
                {
                    return ErrorMsg;
                }
                switch (DayApprovalStatus)
                {
                    case DayApprovalStatus.Approved: return Resources.WinTid.Approved;
                    case DayApprovalStatus.NotApproved: return Resources.WinTid.NotApproved;
                    case DayApprovalStatus.InvalidApprovalOrder: return Resources.WinTid.InvalidApprovalSequence;
                    case DayApprovalStatus.DayNotCalculated: return Resources.WinTid.NotCalculated;
                    case DayApprovalStatus.DayNotProjectAllocated: return Resources.WinTid.DayNotActivityAllocated;
                    case DayApprovalStatus.MissingOutReg: return Resources.WinTid.FunctionName_GlemteUtstemplinger;
                    case DayApprovalStatus.MissingInAndOutReg: return Resources.WinTid.MissingDayRegistrationsOrResults;
                    case DayApprovalStatus.PartiallyApproved: return Resources.WinTid.PartiallyApprovedByOtherManager;
                    case DayApprovalStatus.MissingApprovalPrivileges: return Resources.WinTid.ManagerMissingApprovalPrivileges;
                }
                // A status not listed above, such as Unhandled without an exception, gives null.
                return null;
            }
        }
    }
}
