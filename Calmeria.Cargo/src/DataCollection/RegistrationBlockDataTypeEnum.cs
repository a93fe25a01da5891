/*
 * Data types of a registration block, with explicit values 0 to 3.
 */
namespace Calmeria.Cargo.DataCollection
{
    public enum RegistrationBlockDataTypeEnum
    {
        Alphanumeric = 0,
        Number = 1,
        Date = 2,
        Time = 3
    }
}
