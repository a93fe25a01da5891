/*
 * Describes a published shift and derives its request status for a position from the requests
 * attached to it. A non-null SubstitutionFor makes it a substitution shift; otherwise it is an
 * extra shift.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace Calmeria.Cargo.ShiftPlan
{
    [Serializable]
    public class PublishedShiftCargo
    {
        #region Public properties

        /// <summary>
        /// The lists start empty, so the request queries below work on a new instance without null
        /// checks.
        /// </summary>
        public List<ShiftDepartmentCargo> Departments { get; set; } = new List<ShiftDepartmentCargo>();
        public List<ShiftCompetenceCargo> Competences { get; set; } = new List<ShiftCompetenceCargo>();

        /// <summary>
        /// @deprecated Request cargo is for transitioning into the new approve request model. We are keeping status, the way it is for now.
        /// </summary>
        public List<ShiftRequestCargo> Requests { get; set; } = new List<ShiftRequestCargo>();

        public long ShiftId { get; set; }
        public DateTime Date { get; set; }
        public ShiftTypeEnum Type { get; set; }
        public int Mskjema { get; set; }
        public int OriginalMskjema { get; set; }
        public int Pskjema { get; set; }
        public int DepartmentId { get; set; }
        public DateTime FromTime { get; set; }
        public DateTime ToTime { get; set; }
        public string CreatedBy { get; set; }
        public long? SubstitutionFor { get; set; }

        /// <summary>
        /// Matches the Status string exactly, so only lower-case "pending" counts.
        /// </summary>
        public bool HasPendingRequests =>
            Requests.Count > 0 && Requests.Any(req => req.Status == "pending");

        /// <summary>
        /// True when any request, for any position, is approved.
        /// </summary>
        public bool IsApproved => Requests.Any(req => req.IsApproved);

        public bool IsApprovedFor(long positionId) =>
            Requests.Any(req => req.IsApproved && req.PositionId == positionId);

        public bool IsRejectedFor(long positionId) =>
            Requests.Any(req => req.IsRejected && req.PositionId == positionId);

        public bool IsPendingFor(long positionId) =>
            Requests.Any(req => req.IsPending && req.PositionId == positionId);

        /// <summary>
        /// Checks run in this order: no requests gives Available, an approval for any position
        /// gives Unavailable, then this position's pending request, then its rejected request, else
        /// Available. For example, position 5 pending while position 7 is approved yields
        /// Unavailable for 5.
        /// </summary>
        public ShiftRequestStatusForPosition GetRequestStatusForPosition(long positionId)
        {
            if (!Requests.Any())
                return ShiftRequestStatusForPosition.Available;

            if (IsApproved)
                return ShiftRequestStatusForPosition.Unavailable;

            if (IsPendingFor(positionId))
                return ShiftRequestStatusForPosition.Pending;

            if (IsRejectedFor(positionId))
                return ShiftRequestStatusForPosition.Unavailable;

            return ShiftRequestStatusForPosition.Available;
        }

        public bool IsSubstitutionShift => SubstitutionFor != null;
        public bool IsExtraShift => !IsSubstitutionShift;
        #endregion
    }
}
