/*
 * Log types 0 to 3; Alle is 0 and so the default.
 */
namespace Calmeria.Cargo
{
    public enum LoggTypeEnum
    {
        Alle = 0,
        KategoriVarsling = 1,
        SykefravaerVarsling = 2,
        Notat = 3
    }
}
