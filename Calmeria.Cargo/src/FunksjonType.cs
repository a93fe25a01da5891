/*
 * Two function types; Default is 0 and Reports is 1.
 */
namespace Calmeria.Cargo
{
    public enum FunksjonType
    {
        Default = 0,
        Reports = 1,
    }
}
