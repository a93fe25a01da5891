namespace Calmeria.Cargo
{
    /// <summary>
    /// All is 0, so an unset method reads as All.
    /// </summary>
    public enum RegistrationMethodEnum
    {
        All = 0,
        Production = 1,
        ProjectAllocation = 2,
        And = 3,
        EventIn = 5,
        LMS = 7,
        ManualRegistration = 8,
        SelfRegistrationOnApp = 11,
        Undefined = 12,
    }
}
