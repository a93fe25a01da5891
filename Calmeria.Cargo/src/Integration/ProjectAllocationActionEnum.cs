/*
 * Project allocation actions, Delete (0), Lock (1) and UnlockAndLock (2).
 */
namespace Calmeria.Cargo.Integration
{
    public enum ProjectAllocationActionEnum
    {
        Delete = 0,
        Lock = 1,
        UnlockAndLock = 2
    }
}
