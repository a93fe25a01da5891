namespace Calmeria.Cargo.Integration
{
    /// <summary>
    /// The enumerator containting the mustering export setup row fields, with reference to data fields. New fields with
    /// reference to new data fields should bee added here with a reference to the requierd data field from Hovedmenyen > Rutiner > Programkjøring > Eksport av separerte filer > Feltdefinisjon.
    /// </summary>
    public enum MusteringExportFieldEnum
    {
        /// <summary>
        /// Codes below 100 are mustering row fields.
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
        JobCategoryId = 11,

        /// <summary>
        /// Shared codes from 101 up; 116 and 117 are not used here.
        /// </summary>
        EmployeePersonNumber = 101,
        UserInput = 102,
        TransactionCounter = 105,
        FreeText = 106,
        FromTime = 109,
        ToTime = 110,
        RowNumber = 111,
        AutomaticSequenceNumber = 112,
        EmployeePositionId = 113,
        WeekNr = 114,
        CurrentDate = 115,
        EmployeeDateOfBirth = 118,
        CountryCode = 119,
        ExternalPositionId = 120,
        CorrelationId = 121,
        RowSendingId = 122,
    }
}
