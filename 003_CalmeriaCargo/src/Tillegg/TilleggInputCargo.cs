using System;


namespace Calmeria.Cargo.Tillegg
{
    [Serializable]
    public class TilleggInputCargo
    {
        private Calmeria.Cargo.Felles.StringIdOgStringListe _variableTillegg;
        private Calmeria.Cargo.Felles.LongIdOgStrengListe _jobbList;
        private Calmeria.Cargo.Felles.LongIdOgStrengListe _costCenterList;

        public Calmeria.Cargo.Felles.StringIdOgStringListe VariableTillegg
        {
            get { return _variableTillegg; }
            set { _variableTillegg = value; }
        }

        public Calmeria.Cargo.Felles.LongIdOgStrengListe JobbList
        {
            get { return _jobbList; }
            set { _jobbList = value; }
        }

        public Calmeria.Cargo.Felles.LongIdOgStrengListe CostCenterList
        {
            get { return _costCenterList; }
            set { _costCenterList = value; }
        }
    }
}
