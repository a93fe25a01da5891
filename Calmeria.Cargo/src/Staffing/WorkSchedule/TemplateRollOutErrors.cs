/*
 * Shared message constants for template roll-out failures.
 */
namespace Calmeria.Cargo.Staffing.WorkSchedule
{
    public class TemplateRollOutErrors
    {
        public const string NothingToRollOut = "Nothing to roll out";

        public const string TemplateNotFound = "Template not found";
    }
}
