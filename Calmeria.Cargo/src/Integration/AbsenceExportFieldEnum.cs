namespace Calmeria.Cargo.Integration
{
    /// <summary>
    /// The enumerator containting the absence export setup row fields, with reference to data fields. New fields with
    /// reference to new data fields should bee added here with a reference to the requierd data field from Hovedmenyen > Rutiner > Programkjøring > Eksport av separerte filer > Feltdefinisjon.
    /// </summary>
    public enum AbsenceExportFieldEnum
    {
        /// <summary>
        /// Codes below 100 are data fields of the absence row itself.
        /// </summary>
        ExternalEmployeeId = 0,
        EmployeeWageNumber = 1,
        FirmId = 2,
        DepartmentId = 3,
        DepartmentIdAlfa = 4,
        StartDate = 5,
        EndDate = 6,
        WageType = 7,
        ResultInHour = 8,
        NumberOfCalendarDays = 9,
        ResultInWorkingDay = 10,
        Percentage = 11,
        FixedValue = 12,
        JobCategoryId = 13,

        /// <summary>
        /// Codes from 101 up are shared across the export field enums; the same number means the
        /// same field in each.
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
        CurrentDate = 115,
        EmployeeDateOfBirth = 118,
        ExternalPositionId = 120,
        CorrelationId = 121,
        /// <summary>
        /// The trailing comma allows another member without editing this line.
        /// </summary>
        RowSendingId = 122,
    }
}
