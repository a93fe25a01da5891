/*
 * Five job search forms numbered 0 to 4; CurrentJobs is the default.
 */
namespace Calmeria.Cargo
{
    public enum FormTypesJobSok
    {
        CurrentJobs = 0,
        UserId = 1,
        Default = 2,
        Filter = 3,
        All = 4,
    }
}
