/*
 * Carries three lists through plain properties that do no checks: VariableTillegg of type
 * StringIdOgStringListe, and JobbList and CostCenterList of type LongIdOgStrengListe.
 */
using System;


namespace Calmeria.Cargo.Tillegg
{
    [Serializable]
    public class TilleggInputCargo
    {
        /// <summary>
        /// Fields left unassigned stay null, and the getters return them as they are.
        /// </summary>
        private Calmeria.Cargo.StringIdOgStringListe _variableTillegg;
        private Calmeria.Cargo.LongIdOgStrengListe _jobbList;
        private Calmeria.Cargo.LongIdOgStrengListe _costCenterList;

        public Calmeria.Cargo.StringIdOgStringListe VariableTillegg
        {
            get { return _variableTillegg; }
            set { _variableTillegg = value; }
        }

        public Calmeria.Cargo.LongIdOgStrengListe JobbList
        {
            get { return _jobbList; }
            set { _jobbList = value; }
        }

        public Calmeria.Cargo.LongIdOgStrengListe CostCenterList
        {
            get { return _costCenterList; }
            set { _costCenterList = value; }
        }
    }
}
