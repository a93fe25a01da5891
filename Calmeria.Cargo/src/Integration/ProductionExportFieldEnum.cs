namespace Calmeria.Cargo.Integration
{
    /// <summary>
    /// The enumerator containting the production export setup row fields, with reference to data fields. New fields with
    /// reference to new data fields should bee added here with a reference to the requierd data field from Hovedmenyen > Rutiner > Programkjøring > Eksport av sepparerte filer > Feltdefinisjon.
    /// </summary>
    public enum ProductionExportFieldEnum
    {
        /// <summary>
        /// Codes below 100 are production row fields, including the job and project fields.
        /// </summary>
        ExternalEmployeeId = 0,
        EmployeeWageNumber = 1,
        FirmId = 2,
        DepartmentId = 3,
        DepartmentIdAlfa = 4,
        Date = 5,
        StartDatePeriod = 6,
        EndDatePeriod = 7,
        WageType = 8,
        Result = 9,
        FixedValue = 10,
        JobNumber = 11,
        Pfield1 = 12,
        Pfield2 = 13,
        Pfield3 = 14,
        Pfield4 = 15,
        Pfield5 = 16,
        JobCategoryId = 17,

        /// <summary>
        /// Shared codes from 101 up; 103, 107, 108 and 116 appear only in this enum.
        /// </summary>
        EmployeePersonNumber = 101,
        UserInput = 102,
        InvoiceText = 103,
        TransactionCounter = 105,
        FreeText = 106,
        NumberOfItemsProduced = 107,
        NumberOfDefectsProduced = 108,
        FromTime = 109,
        ToTime = 110,
        RowNumber = 111,
        AutomaticSequenceNumber = 112,
        EmployeePositionId = 113,
        WeekNr = 114,
        CurrentDate = 115,
        JobStatus = 116,
        EmployeeDateOfBirth = 118,
        CountryCode = 119,
        ExternalPositionId = 120,
        CorrelationId = 121,
        RowSendingId = 122,
    }
}
