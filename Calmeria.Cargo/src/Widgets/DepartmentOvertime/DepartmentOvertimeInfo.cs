namespace Calmeria.Cargo.Widgets.DepartmentOvertime
{
    /// <summary>
    /// Contains aggregated department info, like department id and sum of overtime hours for some
    /// aribitrary set of attendance cards.
    /// </summary>
    public class DepartmentOvertimeInfo
    {
        public int DepartmentId { get; set; }
        public string DepartmentName { get; set; }
        public double Hours { get; set; }
    }
}
