/*
 * Indexes a sequence of department cargos two ways, by number and by alpha code, and exposes both
 * lookups through indexers. A repeated number throws on Add during construction, while a repeated
 * alpha code keeps the first department seen.
 */
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Enhet
{
    [Serializable]
    public class AvdelingListe
    {
        
        public Dictionary<int, AvdelingCargo> AvdelingIdListe { get; } = new Dictionary<int, AvdelingCargo>();
        public Dictionary<string, AvdelingCargo> AvdelingAlfaListe { get; } = new Dictionary<string, AvdelingCargo>();

        private AvdelingListe()
        {
        }

        public AvdelingListe(IEnumerable<AvdelingCargo> avdelinger)
        {
            foreach (var avdeling in avdelinger)
            {
                AvdelingIdListe.Add(avdeling.AvdelingNr, avdeling);
                // Alpha codes may repeat across departments, so later ones with the same code can
                // only be reached by number.
                if (!AvdelingAlfaListe.ContainsKey(avdeling.Alfa))
                {
                    AvdelingAlfaListe.Add(avdeling.Alfa, avdeling);
                }
            }
        }

        public AvdelingCargo this[int avdelingNr]
        {
            // Throws KeyNotFoundException for a number that was not in the input sequence.
            get => AvdelingIdListe[avdelingNr];
        }

        public AvdelingCargo this[string avdelingAlfa]
        {
            get => AvdelingAlfaListe[avdelingAlfa];
        }
    }
}
