/*
 * Plain data record with public fields and no change tracking. Every field keeps its type's
 * default until assigned, so the strings start null.
 */
using System;

namespace Calmeria.Cargo.Grunndata
{
    [Serializable]
    public class DelerUttakCargo
    {
        public DelerUttakCargo()
        {
        }

        public long AnsattNr;
        public DateTime Dato;
        public long JobbNr;
        public string DelNr;
        public DateTime Registrert;
        public double Antall;
        public int Merk;
        public string BrukerId;
        public bool TasMed;
        public bool Belastes;
        public bool Monstr;
        public DateTime FraDato;
        public DateTime TilDato;
        public string Generelt;
    }
}
