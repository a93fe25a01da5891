/*
 * Holds the selection for a project-hours report. It keeps an employee, a user id, a switch for
 * showing P-fields, and any number of P-field lists, one per P-field type. LeggTilPfelt routes
 * each added cargo to the list for its type, creating that list on first use, and HentPfeltListe
 * looks a list up by type.
 */
using System;
using System.Collections.Generic;
using Calmeria.Cargo.Jobb;

namespace Calmeria.Cargo
{
    [Serializable]
    public class ProsjektTimerRapportCargo : RapportCargoBase
    {
        private long _ansattNr;
        private string _brukerId;
        private bool _visPfelter;
        /// <summary>
        /// Starts empty and non-null; replacing it with null through the setter makes both methods
        /// below throw.
        /// </summary>
        private List<PfeltListe> _pfeltListeListe = new List<PfeltListe>();

        public ProsjektTimerRapportCargo() : base()
        {
            _rapportType = RapportTypeEnum.ProsjektTimerRapport;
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

        public bool VisPfelter
        {
            get => _visPfelter;
            set => _visPfelter = value;
        }

        public List<PfeltListe> PfeltListeListe
        {
            get => _pfeltListeListe;
            set => _pfeltListeListe = value;
        }
        /// <summary>
        /// List.Find returns the first list whose type matches, or null when no list of that type
        /// has been added yet.
        /// </summary>
        public PfeltListe HentPfeltListe(PfeltTypeEnum pfeltType)
        {
            return _pfeltListeListe.Find(pl => pl.PfeltType == pfeltType);
        }
        /// <summary>
        /// Looks up the list for pfeltType and creates and appends one if none exists, so each type
        /// gets at most one list through this method.
        /// </summary>
        public void LeggTilPfelt(PfeltTypeEnum pfeltType, PfeltCargo cargo)
        {
            PfeltListe pfeltListe = _pfeltListeListe.Find(pl => pl.PfeltType == pfeltType);

            if (pfeltListe == null)
            {
                pfeltListe = new PfeltListe(pfeltType);
                _pfeltListeListe.Add(pfeltListe);
            }

            // Keys are numbered from 1 by position, so with two entries already present the new
            // cargo gets key 3.
            pfeltListe.Add(pfeltListe.Count + 1, cargo);
        }

        /// <summary>
        /// One flag for each of the five P-fields; this class only stores them and does not read
        /// them.
        /// </summary>
        public bool NullValuesPfield1 { get; set; }
        public bool NullValuesPfield2 { get; set; }
        public bool NullValuesPfield3 { get; set; }
        public bool NullValuesPfield4 { get; set; }
        public bool NullValuesPfield5 { get; set; }

        public bool IsRunFromDashboard { get; set; }
    }
}
