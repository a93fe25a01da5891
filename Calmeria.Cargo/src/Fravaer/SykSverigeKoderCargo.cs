using System;

namespace Calmeria.Cargo.Fravaer
{
    /// <summary>
    /// One code rule of a Swedish sick-leave agreement (a row of syk_sverige_koder). The agreement
    /// number is kept by the caller, not here. Integer fields hold int.MinValue when not set.
    /// </summary>
    [Serializable]
    public class SykSverigeKoderCargo
    {
        public SykSverigeKoderCargo()
        {
        }

        public SykSverigeKoderCargo(int fraKode, int tilKode, int dagNr, int percent, int dagTeller)
        {
            FraKode = fraKode;
            TilKode = tilKode;
            DagNr = dagNr;
            Percent = percent;
            DagTeller = dagTeller;
        }

        public int FraKode { get; set; }
        public int TilKode { get; set; }
        public int DagNr { get; set; }
        public int Percent { get; set; }
        public int DagTeller { get; set; }
    }
}
