/*
 * Represents a shift on a schedule day, keyed by a long Id, with a shift type and overview data.
 * The published-shift status in that overview data decides whether the shift may be published,
 * unpublished or changed. Each Validate method throws a ValidationException when its action is
 * blocked. Copy makes a new shift with the same type and copied tasks.
 */
using Calmeria.Cargo.Shared;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;
using Newtonsoft.Json;
using SupportLibrary.Exceptions;
using System;
using System.Linq;
using Calmeria.Resources;

namespace Calmeria.Cargo.Staffing.WorkSchedule
{
    [System.Serializable]
    public class WorkScheduleShift : BaseCargo<long>
    {
        /// <summary>
        /// DayId stays -1 until the shift is attached to a day.
        /// </summary>
        public long DayId { get; set; } = -1;

        public int ShiftTypeId { get; set; }

        /// <summary>
        /// Each new shift gets its own overview object with no published shift and status None.
        /// </summary>
        public ShiftOverviewData OverviewData { get; set; } = new ShiftOverviewData
        {
            PublishedShift = null,
            Status = OverviewShiftStatus.None
        };

        [JsonIgnore]
        public bool IsReplacementShift => OverviewData?.PublishedShift?.ReplacementShiftId == this.Id;

        [JsonIgnore]
        public bool IsOriginalShift => OverviewData?.PublishedShift?.OriginalShiftId == this.Id;

        public void SetNewId(long newId)
        {
            Id = newId;
        }

        public void ValidateShiftCanBePublished()
        {
            // Publishing is blocked for Published or Assigned status, and a shift with no
            // published record passes.
            if(OverviewData?.PublishedShift?.Status == WorkScheduleOverviewPublishedShiftStatus.Published)
            {
                throw new ValidationException(WinTid.ShiftAlreadyPublished);
            }

            if(OverviewData?.PublishedShift?.Status == WorkScheduleOverviewPublishedShiftStatus.Assigned)
            {
                throw new ValidationException("Cant publish an assigned shift");
            }
        }

        public void ValidateShiftCanBeUnpublished()
        {
            // Only Assigned status blocks unpublishing.
            if(OverviewData?.PublishedShift?.Status == WorkScheduleOverviewPublishedShiftStatus.Assigned)
            {
                throw new ValidationException(WinTid.WinTid_ShiftPlan_ShiftAlreadyAssigned);
            }
        }

        public WorkScheduleShift Copy()
        {
            // Id, DayId and published data are left at their defaults, so the copy starts as a
            // new, unpublished shift. Its tasks are copied through WorkScheduleTask.Copy.
            return new WorkScheduleShift
            {
                ShiftTypeId = ShiftTypeId,
                OverviewData = new ShiftOverviewData {
                    Tasks = OverviewData?.Tasks?.Select(task => task.Copy()).ToList() ?? new System.Collections.Generic.List<WorkScheduleTask>()
                }
            };
        }

        public void ValidatedShiftCanBeChanged()
        {
            // Any published record whose status is not NotPublished blocks the change, and
            // WorkScheduleRow.ValidateCanBeDeleted relies on this.
            if(this.OverviewData?.PublishedShift != null &&
               this.OverviewData.PublishedShift.Status != WorkScheduleOverviewPublishedShiftStatus.NotPublished)
            {
                throw new ValidationException(WinTid.CantChangePublishedShift);
            }
        }

        public bool GotFlattenedButOriginallyExisted { get; set; }
    }
}
