/*
 * Three export setups numbered 0 to 2; VariousExport is the default.
 */
namespace Calmeria.Cargo
{
    public enum ExportSetupConfigurationTypeEnum
    {
        VariousExport = 0,
        AbsenceExport = 1,
        SchemaTimeExport = 2
    }
}
