using System;

namespace Calmeria.Cargo.Prosjekt
{    
    /// <summary>
    /// dto del i felles prosjektliste
    /// </summary>
    [Serializable]
    public class MainProjectCargo
    {
        /// <summary>
        /// Hent/sett hovedprosjektnr
        /// </summary>
        public long MainProsjektNr { get; set; }
        /// <summary>
        /// Hent/sett navn
        /// </summary>
        public string Navn { get; set; }
        /// <summary>
        /// Hent/sett systemtray
        /// </summary>
        public bool SystemTray { get; set; }
    }
}
