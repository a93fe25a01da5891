/*
 * Bit flags In 1, Out 2 and Absence 4; All is 7, their union.
 */
using System;

namespace Calmeria.Cargo
{
    [Flags]
    public enum RegistrationStatuses
    {
        None = 0x0,
        In = 0x0001,
        Out = 0x0002,
        Absence = 0x0004,
        All = 0x0007,
    }
}
