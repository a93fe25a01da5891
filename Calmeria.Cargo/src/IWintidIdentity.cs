/*
 * An identity that also exposes a position ID and an employee ID.
 */
using System.Security.Principal;

namespace Calmeria.Cargo
{
    public interface IWintidIdentity : IIdentity
    {
        long PositionId { get; }
        int EmployeeId { get; }
    }
}
