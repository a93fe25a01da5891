using System;

namespace Calmeria.Cargo.Prosjekt
{
    /// <summary>
    /// dto del i felles prosjektliste
    /// </summary>
    [Serializable]
    public class PersonalProjectCargo
    {
        /// <summary>
        /// Hent/sett id
        /// </summary>
        public int ProsjektNr { get; set; }
        /// <summary>
        /// Hent/sett navn
        /// </summary>
        public string Navn { get; set; }
        /// <summary>
        /// Hent/sett hovedprosjekt nr
        /// </summary>
        public long HovedProsjektNr { get; set; }
        /// <summary>
        /// Hent/sett valgt
        /// </summary>
        public bool Valgt { get; set; }
        /// <summary>
        /// Hent/sett ansattnr
        /// </summary>
        public long AnsattNr { get; set; }
        /// <summary>
        /// Hent/sette verdi om prosjektet er nytt
        /// </summary>
        public bool IsNew { get; set; }
    }
}
