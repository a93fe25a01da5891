using System;

namespace Calmeria.Cargo.Prosjekt
{
    /// <summary>
    /// dto for registrerte timerapport
    /// </summary>
    [Serializable]
    public class PersonalProjectResultsCargo
    {
        /// <summary>
        /// Hent/sett prosjektnr
        /// </summary>
        public int ProsjektNr { get; set; }
        /// <summary>
        /// Hent/sett ansattnr
        /// </summary>
        public long AnsattNr { get; set; }
        /// <summary>
        /// Hent/sett dato
        /// </summary>
        public DateTime Dato { get; set; }
        /// <summary>
        /// Hent/sett resultat
        /// </summary>
        public double Resultat { get; set; }
    }
}
