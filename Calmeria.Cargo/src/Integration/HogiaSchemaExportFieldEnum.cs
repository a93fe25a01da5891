namespace Calmeria.Cargo.Integration
{
    /// <summary>
    /// The enumerator containting the schema export setup row fields, with reference to data fields. New fields with
    /// reference to new data fields should bee added here with a reference to the requierd data field from Hovedmenyen > Rutiner > Programkjøring > Eksport av separerte filer > Feltdefinisjon.
    /// </summary>
    public enum HogiaSchemaExportFieldEnum
    {
        /// <summary>
        /// Field codes for this schema export; the member names are Swedish.
        /// </summary>
        AnstalldNr = 0,
        StartDag = 1,
        StartTid = 2,
        SlutDag = 3,
        SlutTid = 4,
        Langd = 5,
    }
}
