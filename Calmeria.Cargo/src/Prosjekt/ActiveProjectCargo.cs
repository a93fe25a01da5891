using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Prosjekt
{
    /// <summary>
    /// dto del i felles prosjektliste
    /// </summary>
    [Serializable]
    public class ActiveProjectCargo
    {
        /// <summary>
        /// Hent/sett id
        /// </summary>
        public int ProsjektNr { get; set; }
        /// <summary>
		/// Hent/sett Navn
		/// </summary>
        public string Navn { get; set; }
        /// <summary>
        /// Hent/sett Hovedprosjekt nr
        /// </summary>
        public long HovedProsjektNr { get; set; }
        /// <summary>
        /// Hent/sett ansattnr
        /// </summary>
        public long AnsattNr { get; set; }
        /// <summary>
        /// Sier om prosjektet er et hovedprosjekt
        /// </summary>
        public bool IsMainProject { get; set; }
        /// <summary>
        /// Hent/sett liste med aktive prosjekter
        /// </summary>
        public List<ActiveProjectCargo> ActiveProjectCargoList { get; set; }
    }
}
