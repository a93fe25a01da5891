namespace Calmeria.Cargo
{
    /// <summary>
    /// Numbering starts at 1 and skips 4.
    /// </summary>
    public enum Moduls
    {
        Alle = 1,
        Wintid = 2,
        WtKonfig = 3,
        Web = 5,
        Dashboard = 6,
        Management = 7,
        Configuration = 8,
        Cargo = 9,
        WinTidLederProgramoppsett = 10,
        WinTidLederSkjermbilde = 11,
        WinTid_Leder = 12,
        WinTid_MinTid = 13,
    }
}
