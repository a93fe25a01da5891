/*
 * Plain serializable holder for thirteen values. They are set either all at once through the full
 * constructor or one by one through the public setters after the parameterless constructor.
 */
using System;

namespace Calmeria.Cargo.Registrering
{
    [Serializable]
    public class StempParResultatCargo
    {
        public long AnsattNr { get; set; }

        public DateTime Dato { get; set; }

        public long JobbNr { get; set; }

        public int KategoriNr { get; set; }

        public DateTime StempParInntid { get; set; }

        public double StempParResResultat { get; set; }

        public bool StempParResGodkjent { get; set; }

        public bool StempParResOverfort { get; set; }

        public int StempParStartDag { get; set; }

        public double StempParResResultatMin { get; set; }

        public double StempParResAntall { get; set; }

        public double StempParResVrak { get; set; }

        public DateTime StempParTilDatoTid { get; set; }

        /// <summary>
        /// Copies each argument to the property of the same name, with no checks or conversions, so
        /// any value is accepted as given.
        /// </summary>
        public StempParResultatCargo(long ansattNr, DateTime dato, long jobbNr, int kategoriNr, DateTime stempParInntid, 
            double stempParResResultat, bool stempParResGodkjent, bool stempParResOverfort, int stempParStartDag, 
            double stempParResResultatMin, double stempParResAntall, double stempParResVrak, DateTime stempParTilDatoTid)
        {
            AnsattNr = ansattNr;
            Dato = dato;
            JobbNr = jobbNr;
            KategoriNr = kategoriNr;
            StempParInntid = stempParInntid;
            StempParResResultat = stempParResResultat;
            StempParResGodkjent = stempParResGodkjent;
            StempParResOverfort = stempParResOverfort;
            StempParStartDag = stempParStartDag;
            StempParResResultatMin = stempParResResultatMin;
            StempParResAntall = stempParResAntall;
            StempParResVrak = stempParResVrak;
            StempParTilDatoTid = stempParTilDatoTid;
        }

        /// <summary>
        /// Leaves every property at its type default: DateTime.MinValue for the dates, 0 for the
        /// numbers and false for the flags.
        /// </summary>
        public StempParResultatCargo()
        {
        }
    }
}
