/*
 * Internal enum, visible only in this assembly, with implicit values 0 to 4.
 */
namespace Calmeria.Cargo.DataCollection
{
    enum RSEnum
    {
        GID,
        DID,
        OperatingMode,
        RecordType,
        RecordTypeModification
    }
}
