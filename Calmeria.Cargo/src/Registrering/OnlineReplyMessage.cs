using System;

namespace Calmeria.Cargo.Registrering
{
    /// <summary>
    /// Denne cargoklassen brukes til å returnere meldinger til stempelklokken/db tjenesten. 
    /// Reply brukes som en string array, der posisjon 0 i arrayen inneholder den primære meldinga som skal vises i klokka. 
    /// Posisjon 1 inneholder en evt. utdypende melding, som f.eks dynamisk meldinger basert på brudds informasjon.
    /// </summary>
    [Serializable]
    public class OnlineReplyMessage
    {
        public OnlineReplyMessage()
        {
            //Setter opp string array med to plasser, primær melding og en utdypende melding.
            Reply = new string[2];
            // Registrations start as Unknown until the logic assigns a real status.
            Status = RegistreringStatusEnum.Unknown;
        }
        /// <summary>
        /// En string array - position 0 = primær melding, position 1 = utdypende melding.
        /// </summary>
        public string[] Reply { get; set; }

        /// <summary>
        /// Hvilken status registreringen fikk, f.eks.  RegistreringStatusEnum.Slettet
        /// </summary>
        public RegistreringStatusEnum Status { get; set; }

        public bool ContainsEmployeeName { get; set; }
    }
}
