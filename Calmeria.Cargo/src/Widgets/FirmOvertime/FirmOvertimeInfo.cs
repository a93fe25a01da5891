namespace Calmeria.Cargo.Widgets.FirmOvertime
{
    /// <summary>
    /// Contains aggregated firm info, like firm id and sum of overtime hours for some
    /// aribitrary set of attendance cards.
    /// </summary>
    public class FirmOvertimeInfo
    {
        public int FirmId { get; set; }
        public string FirmName { get; set; }
        public double Hours { get; set; }
    }
}
