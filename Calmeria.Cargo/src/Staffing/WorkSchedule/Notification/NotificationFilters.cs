/*
 * Criteria for choosing whom to notify about shifts on a date: department ids, skill ids and
 * selected position ids, each list starting empty.
 */
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Staffing.WorkSchedule.Notification
{
    public class NotificationFilters
    {
        public DateTime Date { get; set; }

        public List<int> DepartmentIds { get; set; }= new List<int>();

        public List<int> Skills { get; set; } = new List<int>();

        public List<long> SelectedPositionIds { get; set; } = new List<long>();
    }
}
