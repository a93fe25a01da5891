namespace Calmeria.Cargo.Integration
{
    /// <summary>
    /// The enumerator containting the time export setup row fields, with reference to data fields. New fields with
    /// reference to new data fields should bee added here with a reference to the requierd data field from Hovedmenyen > Rutiner > Programkjøring > Eksport av sepparerte filer > Feltdefinisjon.
    /// </summary>
    public enum SweedishSchemaExportFieldEnum
    {
        /// <summary>
        /// Field codes for this export, numbered 0 to 8 in output order.
        /// </summary>
        FirmID = 0,
        TransactionType = 1,
        Period = 2,
        EmployeeID = 3,
        StartDate = 4,
        Filler = 5,
        EndDate = 6,
        WorkHours = 7,
        RowNumber = 8,
    }
}
