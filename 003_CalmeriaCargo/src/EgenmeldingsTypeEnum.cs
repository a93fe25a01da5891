namespace Calmeria.Cargo
{
    /// <summary>
    /// IkkeSpesifisert is 0, so an unset value lands on it.
    /// </summary>
    public enum EgenmeldingsTypeEnum
    {
        IkkeSpesifisert = 0,
        Standard = 1,
        InkluderendeArbeidsliv = 2,
        Svensk = 3,
        Egenerklaering = 4,
        Egenmelding = 5,
        EigenMeldingTolvTrettenDøgn = 6,
        Employeer = 7,
        Full = 8,
        INGEN_REGEL = 9,
        MASTER = 10,
        SickChild = 11,
        Syk = 12,
        TARIFF = 14,
    }
}
