/*
 * Output formats 0 to 8, then Kryss at 10; 9 is unused.
 */
namespace Calmeria.Cargo
{
    public enum RapportVisningEnum
    {
        Xml = 0,
        Html = 1,
        Pdf = 2,
        Excel = 3,
        ExcelGraphical = 4,
        Email = 5,
        None = 6,
        AmlForDE = 7,
        AmlForQA = 8,
        Kryss = 10,
    }
}
