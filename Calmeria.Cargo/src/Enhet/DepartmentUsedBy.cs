/*
 * Two department uses, widgets and published shifts, with implicit values 0 and 1.
 */
namespace Calmeria.Cargo.Enhet
{
    public enum DepartmentUsedBy
    {
        Widgets,
        PublishedShifts
    }
}
