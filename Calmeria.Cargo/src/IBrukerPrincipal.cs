/*
 * A principal that also exposes a user ID, its roles and a role membership check.
 */
using System.Security.Principal;

namespace Calmeria.Cargo
{
    public interface IBrukerPrincipal : IPrincipal
    {
        long BrukerID { get; }
        string[] Roller { get; }
        bool ErBrukerMedlemAvRolle(string rolle);
    }
}
