/*
 * Module numbers 1 to 8, skipping 4; zero names no member.
 */
namespace Calmeria.Cargo
{
    public enum Moduls
    {
        Alle = 1,
        Wintid = 2,
        WtKonfig = 3,
        Web = 5,
        Dashboard = 6,
        Management = 7,
        Configuration = 8
    }
}
