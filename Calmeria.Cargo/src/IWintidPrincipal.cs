/*
 * A principal exposing its roles, beside a two-member role enum where Manager is 0.
 */
using System.Security.Principal;

namespace Calmeria.Cargo
{
    public interface IWintidPrincipal : IPrincipal
    {
        string[] Roller { get; }
    }

    public enum IdentityRole
    {
        Manager,
        Employee
    }
}
