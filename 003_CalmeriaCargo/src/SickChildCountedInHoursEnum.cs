namespace Calmeria.Cargo
{
    /// <summary>
    /// Implicit values 0 to 3. These line up by number with SyktBarnTypeEnum (IkkeSpesifisert,
    /// IDager, ITimer, Calculated).
    /// </summary>
    public enum SickChildCountedInHoursEnum
    {
        Unspecified, CountedIndays, CountedInHours, Calculated,
        ARSSKIFTE = 4,
        All = 5,
        ChildData = 6,
        CountChildren = 7,
        DaysOnEmployee = 8,
        Employee = 9,
        Employeegroup = 10,
        ExplicitDays = 11,
        FraFirma = 12,
        SickChildHoursNotCounted = 14,
    }
}
