/*
 * Holds the selection for a project-status report: a P-field list, an employee number, a user id,
 * and a switch to include inactive jobs. The constructor fixes the report type.
 */
using System;
using Calmeria.Cargo.Jobb;

namespace Calmeria.Cargo
{
    [Serializable]
    public class ProsjektstatusRapportCargo : RapportCargoBase
    {
        /// <summary>
        /// Not initialized, so PfeltListe is null until a caller assigns it.
        /// </summary>
        private PfeltListe _pfeltListe;
        private long _ansattNr;
        private string _brukerId;
        private bool _visInaktiveJobber;

        public ProsjektstatusRapportCargo() : base()
        {
            _rapportType = RapportTypeEnum.ProsjektStatusrapport;
        }

        public PfeltListe PfeltListe
        {
            get => _pfeltListe;
            set => _pfeltListe = value;
        }

        public long AnsattNr
        {
            get => _ansattNr;
            set => _ansattNr = value;
        }

        public string BrukerId
        {
            get => _brukerId;
            set => _brukerId = value;
        }

        public bool VisInaktiveJobber
        {
            get => _visInaktiveJobber;
            set => _visInaktiveJobber = value;
        }
    }
}
