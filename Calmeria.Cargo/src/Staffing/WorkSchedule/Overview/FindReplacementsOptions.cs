/*
 * Carries the options for a replacement search on one shift: the departments and skills to filter
 * by, whether to send notifications, which listing statuses to include, and AML violation options.
 * Derived option types pass through the protected constructors, and the copy constructor lets one
 * options object start from another. Every list property starts out empty, so a new instance never
 * holds a null list unless one is assigned.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Calmeria.Cargo.Shared;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Staffing.WorkSchedule.Overview
{
    public abstract class FindReplacementsOptions
    {
        public long ShiftId { get; set; }
        public List<int> Departments { get; set; } = new List<int>();
        public List<int> Skills { get; set; } = new List<int>();
        public bool SendNotifications { get; set; } = true;
        public List<EmployeeListingStatus> EmployeeListingStatuses { get; set; } = new List<EmployeeListingStatus>();

        protected FindReplacementsOptions() { }

        protected FindReplacementsOptions(long shiftId)
        {
            ShiftId = shiftId;
        }

        protected FindReplacementsOptions(long shiftId, List<int> departments, List<int> skills)
        {
            ShiftId = shiftId;
            Departments = departments;
            Skills = skills;
        }

        /// <summary>
        /// Assigns the lists and the AML options by reference, so the copy and the source share
        /// them: adding a department to one shows up in the other.
        /// </summary>
        protected FindReplacementsOptions(FindReplacementsOptions optionsToClone)
        {
            ShiftId = optionsToClone.ShiftId;
            Departments = optionsToClone.Departments;
            Skills = optionsToClone.Skills;
            SendNotifications = optionsToClone.SendNotifications;
            EmployeeListingStatuses = optionsToClone.EmployeeListingStatuses;
            AmlViolationsOptions = optionsToClone.AmlViolationsOptions;
        }

        /// <summary>
        /// Returns true when any listed status equals the given one, and false for an empty list.
        /// </summary>
        public bool HasEmployeeListingStatus(EmployeeListingStatus status)
        {
            return EmployeeListingStatuses.Exists(existingStatus => existingStatus == status);
        }

        public AmlOverviewViolationOptions AmlViolationsOptions { get; set; }
    }
}
