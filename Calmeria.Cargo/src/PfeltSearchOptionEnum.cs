/*
 * Flags nr 1 and navn 2 combine to 3; NO_SEARCH is 0.
 */
using System;

namespace Calmeria.Cargo
{
    [Flags]
    public enum PfeltSearchOptionEnum
    {
        nr = 0x0001,
        navn = 0x0002,
        NO_SEARCH = 0,
    }
}
