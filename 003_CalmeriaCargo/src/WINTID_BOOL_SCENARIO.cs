namespace Calmeria.Cargo
{
    /// <summary>
    /// Values of the integer on/off settings stored for a code (e.g. OPPDATER_TILLEGG).
    /// </summary>
    public enum WINTID_BOOL_SCENARIO
    {
        ON = 1
    }
}
