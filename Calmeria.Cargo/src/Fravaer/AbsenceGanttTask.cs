/*
 * Describes one bar in an absence Gantt chart: the position and employee it belongs to, its
 * labels, code, colour, start and end, and its AbsenceGanttType.
 */
using System;

namespace Calmeria.Cargo.Fravaer
{
    [Serializable]
    public class AbsenceGanttTask
    {
        public AbsenceGanttTask() { }

        /// <summary>
        /// Sets every property from the arguments in one step; the parameterless constructor leaves
        /// strings null and dates at DateTime.MinValue.
        /// </summary>
        public AbsenceGanttTask(long positionId, int employeeId, string employeeName, string displayName, int code, string color, DateTime start, DateTime end, AbsenceGanttType type)
        {
            PositionId = positionId;
            EmployeeId = employeeId;
            EmployeeName = employeeName;
            DisplayName = displayName;
            Code = code;
            Color = color;
            Start = start;
            End = end;
            Type = type;
        }

        public int EmployeeId { get; set; }
        public long PositionId { get; set; }
        public string EmployeeName { get; set; }
        public string DisplayName { get; set; }
        public int Code { get; set; }
        public string Color { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public AbsenceGanttType Type { get; set; }
    }
}
