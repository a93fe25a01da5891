using System;

namespace Calmeria.Cargo.Registrering
{
    /// <summary>
    /// Cargoklasse som holder på info om oppdraget som skal brukes for å representere stemplinger og overføre fra klokka til db
    /// via online registrering. Det brukes alternative navn for felter som etter senere korrigeringer er gått til å bli dekret i 
    /// databasen for å redusere mulige nødvendige endringer i klokkeprogrammene.<br/><br/> Aktuelle felt er JobNr, JobName, ItemsSucceeded, ItemsFailed.
    /// </summary>
    [Serializable]
    public class JobRegistrationJobCargo
    {
        /// <summary>
        /// JobNr, JobName, ItemsSucceeded and ItemsFailed keep their names so the clock programs
        /// need not change, even though the database columns are named differently.
        /// </summary>
        public long JobNr { get; set; }

        public double ItemsSucceeded { get; set; }

        public double ItemsFailed { get; set; }

        public string Pfield1 { get; set; }

        public string Pfield2 { get; set; }

        public string Pfield3 { get; set; }

        public string Pfield4 { get; set; }

        public string Pfield5 { get; set; }

        public string JobName { get; set; }

        /// <summary>
        /// Antall som er planlagt
        /// </summary>
        public double Planned { get; set; }

        /// <summary>
        /// Not set by the parameterized constructor, so it keeps the enum's default value unless
        /// assigned afterwards.
        /// </summary>
        public JobbStatusEnum JobStatus { get; set; }

        public string RegistrationType { get; set; }

        /// <summary>
        /// Needed so the object can be built empty and filled property by property.
        /// </summary>
        public JobRegistrationJobCargo() { }

        /// <summary>
        /// Constructor for å sende med jobNr og en velgbar type registrering i en property
        /// </summary>
        /// <param name="jobNr"></param>
        /// <param name="jobName"></param>
        /// <param name="itemsSucceeded"></param>
        /// <param name="itemsFailed"></param>
        /// <param name="planned"></param>
        /// <param name="registrationType"></param>
        public JobRegistrationJobCargo(long jobNr, string jobName, double itemsSucceeded, double itemsFailed, double planned, string registrationType) 
        {
            JobNr = jobNr;
            JobName = jobName;
            ItemsSucceeded = itemsSucceeded;
            ItemsFailed = itemsFailed;
            Planned = planned;
            RegistrationType = registrationType;
        }
    }
}
