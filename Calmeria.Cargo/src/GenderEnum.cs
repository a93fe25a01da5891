/*
 * Four values numbered 0 to 3; NotSpecified is 0 and the default.
 */
namespace Calmeria.Cargo
{
    public enum GenderEnum
    {
        NotSpecified = 0,
        Male = 1,
        Female = 2,
        Other = 3,
    }
}
