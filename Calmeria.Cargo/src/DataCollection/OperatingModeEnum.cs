/*
 * Four operating modes with implicit values, so Online is 0 and Unknown is 3.
 */
namespace Calmeria.Cargo.DataCollection
{
    public enum OperatingModeEnum
    {
        Online,
        Offline,
        Autonomous,
        Unknown
    }
}
