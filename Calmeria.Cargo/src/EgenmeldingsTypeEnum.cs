/*
 * Four types numbered 0 to 3; IkkeSpesifisert is 0 and the default.
 */
namespace Calmeria.Cargo
{
    public enum EgenmeldingsTypeEnum
    {
        IkkeSpesifisert = 0,
        Standard = 1,
        InkluderendeArbeidsliv = 2,
        Svensk = 3
    }
}
