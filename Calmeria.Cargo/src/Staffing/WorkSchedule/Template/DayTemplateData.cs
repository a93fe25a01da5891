/*
 * Carries only a day number as a settable integer, with no rules.
 */
namespace Calmeria.Cargo.Staffing.WorkSchedule.Template
{
    public class DayTemplateData
    {
        public int DayNr { get; set; }
    }
}
