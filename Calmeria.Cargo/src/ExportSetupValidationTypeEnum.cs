/*
 * Seven validation targets numbered 0 to 6; Name, at 0, is the default.
 */
namespace Calmeria.Cargo
{
    public enum ExportSetupValidationTypeEnum
    {
        Name = 0,
        FileName = 1,
        XmlRow = 2,
        Row = 3,
        JsonRow = 4,
        ApiConfiguration = 5,
        FilePath = 6
    }
}
