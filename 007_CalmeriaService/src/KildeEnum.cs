namespace Calmeria.Service
{
    /// <summary>
    /// Where an employee's job on a day (AnsattDatoJobbCargo.JobbKommerFra) comes from. 1 marks a
    /// job row set from the master data, the value TilleggService gives the job rows of extras.
    /// </summary>
    public enum KildeEnum
    {
        MasterDefault = 1
    }
}
