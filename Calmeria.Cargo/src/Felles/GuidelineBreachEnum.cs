/*
 * Named guideline breaches with fixed codes 0, 1 and 2.
 */
namespace Calmeria.Cargo.Felles
{
    public enum GuidelineBreachEnum
    {
        TransactionNotPassed = 0,
        InstantiatesServiceClassWithNoDbAccess = 1,
        DataReaderClosedByParent = 2
    }
}
