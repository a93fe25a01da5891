/*
 * Two unit types; Avdeling is 0 and the default, Firma is 1.
 */
namespace Calmeria.Cargo
{
    public enum EnhetsTypeEnum
    {
        Avdeling = 0,
        Firma = 1,
    }
}
