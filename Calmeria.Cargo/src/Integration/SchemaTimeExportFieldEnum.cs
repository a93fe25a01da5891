namespace Calmeria.Cargo.Integration
{
    /// <summary>
    /// The enumerator containting the time export setup row fields, with reference to data fields. New fields with
    /// reference to new data fields should bee added here with a reference to the requierd data field from Hovedmenyen > Rutiner > Programkjøring > Eksport av sepparerte filer > Feltdefinisjon.
    /// </summary>
    public enum SchemaTimeExportFieldEnum
    {
        /// <summary>
        /// Codes below 100 are schema time row fields.
        /// </summary>
        ExternalEmployeeId = 0,
        Date = 1,
        WorkHours = 2,
        FixedValue = 3,

        /// <summary>
        /// Codes 103 to 106 differ from the shared meaning used in the other field enums.
        /// </summary>
        EmployeePersonNumber = 101,
        UserInput = 102,
        FromTime = 103,
        ToTime = 104,
        EmployeePositionId = 105,
        RowNumber = 106,

        CurrentDate = 115,
        ExportName = 117,
        /// <summary>
        /// 116 is declared after 117, so the order of declaration is not the order of the codes.
        /// </summary>
        EmployeeWageNumber = 116,
        ExternalPositionId = 120,
        CorrelationId = 121,
    }
}
