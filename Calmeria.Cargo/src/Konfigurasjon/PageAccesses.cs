namespace Calmeria.Cargo.Konfigurasjon
{
    using System;

    /// <summary>
    /// Accesses for pages in Menu Builder Page Setup view settings, i.e whether they are available in WinTid or/and WinTid Manager
    /// </summary>
    [Flags]
    public enum PageAccesses
    {
        /// <summary>
        /// Flags; All (3) is Employee and Manager combined.
        /// </summary>
        None = 0,
        Employee = 1,
        Manager = 2,
        All = 3
    }
}
