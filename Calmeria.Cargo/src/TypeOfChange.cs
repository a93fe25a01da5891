/*
 * Change kinds with explicit values 0 to 2; AddNew is the default.
 */
namespace Calmeria.Cargo
{
    public enum TypeOfChange
    {
        AddNew = 0,
        UpdateExisting = 1,
        DeleteExisting = 2
    }
}
