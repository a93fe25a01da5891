namespace Calmeria.Cargo.ShiftPlan
{
    #region Using Directives

    using System;

    #endregion

    /// <summary>
    /// ShiftTypeEnum for Vakttype. Inndelingstype for vakter. Inndeling kan foretas
    /// av administrator som en hjelp når forskjellige typer vakter skal behandles i forskjellige typer rapporter o.l.
    /// </summary>
    public enum ShiftTypeEnum
    {
        /// <summary>
        /// Not shift
        /// </summary>
        IsNotShift = -1,
        /// <summary>
        /// Type of 0. Primær vakt. Default.
        /// </summary>
        PrimaryShift = 0,
        /// <summary>
        /// Type of 1. Ekstravakt. Anses som ikke-primær vakt.
        /// </summary>
        AdditionalShift = 1,
    }
}
