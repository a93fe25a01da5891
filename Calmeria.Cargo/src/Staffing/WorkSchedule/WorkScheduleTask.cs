/*
 * Holds a task within a shift, with a shift type, start and end times, and notes.
 */
using Calmeria.Cargo.Shared;
using Newtonsoft.Json;
using SupportLibrary.Exceptions;
using System;

namespace Calmeria.Cargo.Staffing.WorkSchedule
{
    public class WorkScheduleTask : BaseCargo<long>
    {
        /// <summary>
        /// ShiftId stays -1 until the task is attached to a shift.
        /// </summary>
        public long ShiftId { get; set; } = -1;

        public int ShiftTypeId { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public string Notes { get; set; }

        public void SetNewId(long newId)
        {
            Id = newId;
        }

        public WorkScheduleTask Copy()
        {
            // Id and ShiftId are left out, so the copy belongs to no shift until it is attached.
            return new WorkScheduleTask
            {
                ShiftTypeId = ShiftTypeId,
                StartTime = StartTime,
                EndTime = EndTime,
                Notes = Notes
            };
        }
    }
}
