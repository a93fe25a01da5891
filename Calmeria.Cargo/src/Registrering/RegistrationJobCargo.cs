using System;

namespace Calmeria.Cargo.Registrering {
    /// <summary>
    /// Cargoklasse som holder på info om oppdraget som skal brukes for å representere stemplinger og overføre fra klokka til db 
    /// via offline registrering (Servitu). Det brukes alternative navn for felter som etter senere korrigeringer er gått til å bli dekret i 
    /// databasen for å redusere mulige nødvendige endringer i klokkeprogrammene.<br/><br/> Aktuelle felt er JobNr, ItemsSucceeded, ItemsFailed.
    /// </summary>
    [Serializable]
    public class RegistrationJobCargo {

        /// <summary>
        /// Offline registrations carry their own registration id, which the online job cargo does
        /// not have.
        /// </summary>
        public long RegistrationId { get; set; }

        public long JobNr { get; set; }
        
        public double ItemsSucceeded { get; set; }
        
        public double ItemsFailed { get; set; }

    }
}
