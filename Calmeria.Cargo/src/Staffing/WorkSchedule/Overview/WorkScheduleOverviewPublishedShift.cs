using System;
using System.Collections.Generic;
using Calmeria.Cargo.Shared;
using Calmeria.Cargo.ShiftPlan;

namespace Calmeria.Cargo.Staffing.WorkSchedule.Overview
{
    public class WorkScheduleOverviewPublishedShift : BaseCargo<long>
    {
        //its original is the unassigned shift
        public long ReplacementShiftId { get; set; }

        //its original is the created unassigned shift
        public long? OriginalShiftId { get; set; }

        public WorkScheduleOverviewPublishedShiftStatus Status { get; set; }

        public List<int> Skills { get; set; } = new List<int>();

        public List<int> Departments { get; set; } = new List<int>();

        public string SubstitutedBy { get; set; }

        public bool HasSubstitution => SubstitutedBy != null;

        public string Substitutes { get; set; }

        public bool IsSubstituting => Substitutes != null;

        /// <summary>
        /// Replaces Id in place. Recipients keep their own PublishedShiftId and are not updated by
        /// this call.
        /// </summary>
        public void SetNewId(long newId)
        {
            Id = newId;
        }

        public DateTime Date { get; set; }

        public int ShiftTypeId { get; set; }

        public bool IsPublishedToAll { get; set; }

        //All positions that are notified, including those which most recently rejected the offer
        //These shouldn't be considered when listing publications for position
        public List<EmployeeListingStatus> EmployeeListingStatuses { get; set; } = new List<EmployeeListingStatus>();

        public List<WorkScheduleOverviewPublishedShiftRecipient> Recipients { get; set; } =
            new List<WorkScheduleOverviewPublishedShiftRecipient>();

        /// <summary>
        /// Built from an employee's shift: the source becomes OriginalShiftId and the newly created
        /// unassigned shift becomes the replacement. Skills, Departments and Recipients start
        /// empty.
        /// </summary>
        public static WorkScheduleOverviewPublishedShift FromEmployeeShift(WorkScheduleShift sourceShift,
            WorkScheduleShift createdUnassignedShift, DateTime date)
        {
            return new WorkScheduleOverviewPublishedShift
            {
                Status = WorkScheduleOverviewPublishedShiftStatus.Published,
                OriginalShiftId = sourceShift.Id,
                //In this situation we set the original shift as a new shift (unassigned) to invoke the unassigned view of the shift
                ReplacementShiftId = createdUnassignedShift.Id,
                Date = date
            };
        }

        /// <summary>
        /// An already unassigned shift has no separate original, so OriginalShiftId is null and the
        /// source itself is the replacement.
        /// </summary>
        public static WorkScheduleOverviewPublishedShift FromUnassignedShift(
            WorkScheduleShift sourceShift, DateTime date)
        {
            return new WorkScheduleOverviewPublishedShift
            {
                Status = WorkScheduleOverviewPublishedShiftStatus.Published,
                OriginalShiftId = null,
                //In this situation the replacement is the original unassigned shift
                ReplacementShiftId = sourceShift.Id,
                Date = date
            };
        }

        /// <summary>
        /// Pending means the shift is not Assigned and this position has a recipient entry with
        /// HasRequested set. IsNotified is not checked.
        /// </summary>
        public bool IsPendingFor(long positionId)
        {
            return Status != WorkScheduleOverviewPublishedShiftStatus.Assigned &&
                   Recipients.Exists(recipient =>
                       recipient.PositionId == positionId && recipient.HasRequested);
        }

        public ShiftRequestStatusForPosition GetRequestStatusForPosition(long positionId)
        {
            // Assigned takes precedence, so a position that requested an assigned shift gets
            // Unavailable rather than Pending.
            if (Status == WorkScheduleOverviewPublishedShiftStatus.Assigned)
            {
                return ShiftRequestStatusForPosition.Unavailable;
            }

            if (IsPendingFor(positionId))
            {
                return ShiftRequestStatusForPosition.Pending;
            }

            return ShiftRequestStatusForPosition.Available;
        }
    }
}
